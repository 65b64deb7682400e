/*
 * Lists 28 European countries as named values in no alphabetical order, so each underlying integer
 * follows declaration order, from Austria as 0 to Slovenia as 27.
 */
namespace CEActValidation.Settings.ValidationRules.ValidationRuleFunctions
{
	public enum Country
	{
		Austria,
		CzechRepublic,
		Germany,
		Latvia,
		Poland,
		Spain,
		Belgium,
		Denmark,
		Greece,
		Lithuania,
		Portugal,
		Sweden,
		Bulgaria,
		Estonia,
		Hungary,
		Luxembourg,
		Romania,
		UnitedKingdom,
		Croatia,
		Finland,
		Ireland,
		Malta,
		Slovakia,
		Cyprus,
		France,
		Italy,
		Netherlands,
		Slovenia,
	}
}
