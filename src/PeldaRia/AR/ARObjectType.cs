namespace PeldaRia.AR
{
    /// <summary>
    /// Kind of an AR object; AR data files store it as ARObjectData.ObjectTypeId, so the numbers
    /// must not change.
    /// </summary>
    public enum ARObjectType
    {
        Sign = 0,
        SplitGate = 1,
        FinishGate = 2,
        Bariccade = 3,
        Sphere = 4,
        Box = 5,
        Custom = 6
    }
}
