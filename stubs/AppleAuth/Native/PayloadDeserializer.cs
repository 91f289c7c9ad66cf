// Stand-in for the Sign in with Apple plugin's PayloadDeserializer: reads the native answers, of
// which this player gets none.
namespace AppleAuth.Native
{
    public class PayloadDeserializer
    {
    }
}
