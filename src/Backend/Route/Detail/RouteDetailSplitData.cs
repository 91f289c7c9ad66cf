/*
 * A named point at a distance along a route, which may also mark a lap finish. Equality and the
 * hash use only Distance and Name, so two splits with the same place and name compare equal
 * whatever their lap flags are.
 */
namespace Sydenor.Backend.Route.Detail
{
    public class RouteDetailSplitData
    {
        private bool lapFinish;
        private int lapFinishIndex;

        public double Distance;
        public string Name;

        public bool IsLapFinish => lapFinish;

        /// <summary>
        /// Reads -1 whenever the split is not a lap finish, whatever index was stored.
        /// </summary>
        public int LapFinishIndex => IsLapFinish ? lapFinishIndex : -1;

        public void SetLapFinish(bool lapFinish, int lapFinishIndex)
        {
            this.lapFinish = lapFinish;
            this.lapFinishIndex = lapFinishIndex;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (GetType() != obj.GetType())
            {
                return false;
            }

            var other = obj as RouteDetailSplitData;

            return Distance == other.Distance && string.Equals(Name, other.Name);
        }

        public override int GetHashCode()
        {
            int hash = 23;

            hash = hash * 31 + Distance.GetHashCode();

            if (Name != null)
            {
                hash = hash * 31 + Name.GetHashCode();
            }

            return hash;
        }
    }
}
