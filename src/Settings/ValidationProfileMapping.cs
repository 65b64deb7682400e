/*
 * Ties a document type to a validation profile by Guid and resolves the profile through static
 * events that must be subscribed before use. It saves and loads as a Mapping element, and Validate
 * flags a profile that is missing or of the Multi type. Copy-paste follows StoreItems,
 * UpdateFromStored and UnStoreItems, registering the copied profile through AddProfileGlobal or
 * ReplaceProfileGlobal.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;

namespace CEActValidation.Settings
{
    [Serializable]
    public class ValidationProfileMapping : IItemsCopyPaste
    {
        /// <summary>
        /// Invoked without a null check, so reading Profile or pasting with no handler attached
        /// throws NullReferenceException.
        /// </summary>
        public static event Func<Guid, ValidationSettings> GetValidationSettings;
        public static event Action<SettingsProfile, bool> AddProfileGlobal;
        public static event Action<SettingsProfile> ReplaceProfileGlobal;

        public ValidationProfileMapping()
        {

        }
        public String DocumentType { get; set; }

        private Guid profileId = new Guid();
        /// <summary>
        /// Unlike the id setters in ValidationField, this one accepts an empty Guid, so assigning
        /// one clears the profile link.
        /// </summary>
        public Guid ProfileId
        {
            get
            {
                return this.profileId;
            }
            set
            {
                this.profileId = value;
            }
        }
        /// <summary>
        /// Returns the stored copy during a paste and otherwise asks GetValidationSettings on every
        /// read, with no fallback to a global collection.
        /// </summary>
        public ValidationSettings Profile
        {
            get
            {
                if (this.StoredProfile != null)
                    return this.StoredProfile;

                return GetValidationSettings(this.profileId);
            }
        }

        public virtual XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement mainE = xml.CreateElement("Mapping");

            XmlElement xeNew = xml.CreateElement("DocumentType");
            xeNew.InnerText = this.DocumentType;
            mainE.AppendChild(xeNew);

            xeNew = xml.CreateElement("ProfileId");
            xeNew.InnerText = this.ProfileId.ToString();
            mainE.AppendChild(xeNew);

            return mainE;
        }

        public virtual ValidationProfileMapping LoadFromXml(XmlNode xnMain, Boolean optional)
        {
            this.DocumentType = SettingsLoader.LoadString(xnMain, "DocumentType", optional);
            this.ProfileId = SettingsLoader.LoadGuid(xnMain, "ProfileId", optional);
            return this;
        }

        /// <summary>
        /// At most one High warning results. An id that is set but does not resolve is reported
        /// first, and the Multi check runs only when that case does not apply. Profile is read
        /// several times here, each read a separate lookup.
        /// </summary>
        public List<ValidateResult> Validate()
        {
            List<ValidateResult> lsvd = new List<ValidateResult>();

            if (this.profileId != new Guid() && this.Profile == null)
                lsvd.Add(new ValidateResult("Mapping of '" + this.DocumentType + "' : Validation profile was set but does not exist", ValidateResult.Weights.High));

            else if (this.Profile != null && this.Profile.ProfileType == ValidationProfileTypes.Multi)
                lsvd.Add(new ValidateResult("Mapping of '" + this.DocumentType + "' : Validation profile cannot be multi validation", ValidateResult.Weights.High));
            
            return lsvd;
        }
        public ValidationSettings StoredProfile { get; set; }

        public virtual void StoreItems()
        {
            // A profile that does not resolve leaves nothing stored.
            this.StoredProfile = this.Profile;
            this.StoredProfile?.StoreItems();
        }
        public virtual void UnStoreItems()
        {
            if (this.StoredProfile != null)
            {
                this.StoredProfile.UnStoreItems();
                this.StoredProfile = null;
            }
        }

        /// <summary>
        /// Needs StoreItems first; with no stored profile the mapping is pasted as it is.
        /// </summary>
        public virtual void UpdateFromStored(RulePasteLogic logic)
        {
            if (this.StoredProfile == null) { return; }
            // AddNew and AddNewSameParents register the copy and repoint ProfileId.
            // ReplaceExisting swaps it in under the existing id. The stored profile stays set
            // until UnStoreItems.
            switch (logic)
            {
                case RulePasteLogic.AddNew:
                    AddProfileGlobal(this.StoredProfile, false);
                    this.ProfileId = this.StoredProfile.Id;
                    break;
                case RulePasteLogic.AddNewSameParents:
                    AddProfileGlobal(this.StoredProfile, true);
                    this.ProfileId = this.StoredProfile.Id;
                    break;
                case RulePasteLogic.ReplaceExisting:
                    ReplaceProfileGlobal(this.StoredProfile);
                    break;
            }

            // The profile updates its own nested items only after it is registered.
            this.StoredProfile.UpdateFromStored(logic);
        }
    }
}
