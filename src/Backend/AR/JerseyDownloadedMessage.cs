namespace Sydenor.Backend.AR
{
    /// <summary>
    /// Published when a new file of a jersey's texture bundle has been downloaded.
    /// </summary>
    public class JerseyDownloadedMessage
    {
        public JerseyDownloadedMessage(ARJerseyData jersey)
        {
            Jersey = jersey;
        }

        public ARJerseyData Jersey { get; }
    }
}
