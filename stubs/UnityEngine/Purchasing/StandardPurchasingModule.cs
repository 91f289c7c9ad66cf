// Stand-in for Unity IAP's StandardPurchasingModule: the store module, here the billing stand-in (StandInStoreController).
namespace UnityEngine.Purchasing
{
    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule Module = new StandardPurchasingModule();

        private StandardPurchasingModule()
        {
        }

        public string Version
        {
            get { return "stand-in"; }
        }

        public static StandardPurchasingModule Instance()
        {
            return Module;
        }
    }
}
