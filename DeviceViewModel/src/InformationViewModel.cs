namespace ObsaVio
{
    /// <summary>
    /// A message that the drives' view models hand to AppDataModel.ShowDialog.
    /// </summary>
    public class InformationViewModel
    {
        public InformationViewModel(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; private set; }

        public string Message { get; private set; }
    }
}
