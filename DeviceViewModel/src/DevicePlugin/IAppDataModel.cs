namespace ObsaVio.DevicePlugin
{
    /// <summary>
    /// The program's shared data model as the drives' view models call it.
    /// </summary>
    public interface IAppDataModel
    {
        string ApplicationTitle { get; }

        /// <summary>
        /// Reads the drives present again and refreshes their views.
        /// </summary>
        void UpdateModels();

        /// <summary>
        /// Shows an InformationViewModel or ErrorViewModel as a modal message.
        /// </summary>
        void ShowDialog(InformationViewModel dialog);
    }
}
