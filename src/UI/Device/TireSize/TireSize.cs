namespace Sydenor.UI.Device.TireSize {

    /// <summary>
    /// A bicycle tire size: its display name and its wheel circumference in millimetres.
    /// </summary>
    public class TireSize {

        public string Name { get; }

        public int Circumference { get; }

        public TireSize(string name, int circumference) {
            Name = name;
            Circumference = circumference;
        }
    }
}
