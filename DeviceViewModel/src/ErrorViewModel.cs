namespace ObsaVio
{
    /// <summary>
    /// A message that tells of a failure.
    /// </summary>
    public class ErrorViewModel : InformationViewModel
    {
        public ErrorViewModel(string title, string message) : base(title, message)
        {
        }
    }
}
