namespace SyroLio.Mobile.Customs.Interface
{
    /// <summary>
    /// Lets shared code end the app process.
    /// </summary>
    public interface IProcessAppHelper
    {
        /// <summary>
        /// Kill the process of the App
        /// </summary>
        void CloseApp();
    }
}
