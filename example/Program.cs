// The host's part: loads a project, builds a batch and runs the validation activity on it.
Console.WriteLine("example host: not written yet");
