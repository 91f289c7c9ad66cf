namespace Sydenor.Backend.Device.Messages
{
    public enum WrongStateType
    {
        /// <summary>
        /// The trainer never sent its capabilities page, so its control modes are assumed.
        /// </summary>
        UnableToGetCapabilitiesCorrect
    }
}
