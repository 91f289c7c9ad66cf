/*
 * Combines a refresh, editing of both UserSettingsData and UserData through two IDataEditable
 * bases, and a getter for each. It adds FTP estimation, trial extension by campaign id, and a user
 * refresh that returns the new UserData.
 */
using System.Threading.Tasks;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.User.Subscription.TrialExtension;

namespace Sydenor.Backend.User
{
    public interface IUserManager : 
        IRefreshable,
        IDataEditable<UserSettingsData>,
        IDataEditable<UserData>
    {
        UserSettingsData GetSettings();

        UserData GetUser();

        Task<int> GetEstimatedUserFtp();

        Task<ExtendTrialApiGatewayOperationResult> ExtendTrial(string campaignId);

        Task<UserData> RefreshUser();
    }
}
