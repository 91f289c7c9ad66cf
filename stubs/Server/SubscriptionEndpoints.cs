// Part of the servers' stand-in: binding a store purchase to the account (REST API) and trial
// vouchers (gateway).
using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Sydenor.Server
{
    /// <summary>
    /// Users are unpaid and without trial time; these endpoints change that only after a test's own
    /// call (DataStore.AcceptStorePurchases, DataStore.SetTrial).
    /// </summary>
    public static class SubscriptionEndpoints
    {
        private const string BoundSubscriptionType = "STANDARD";
        private static readonly TimeSpan BoundSubscriptionLength = TimeSpan.FromDays(30);

        // Codes of User/Subscription/Store/BindingFailureReason.cs.
        private const int ReceiptIsEmpty = 4083;
        private const int UserHasSubscription = 4085;
        private const int SubscriptionVerificationFailed = 4086;

        public static void Map(IEndpointRouteBuilder endpoints, DataStore data, TokenIssuer tokens)
        {
            // User/Subscription/Store/ApiOperationBindSubscription.cs and its App Store / Play Store
            // forms: deviceid, type (iTunes, GooglePlay) and identifier, a JSON text holding the
            // receipt ({"receipt": ...} or {"purchaseData": {...}}); answers {"userid": n}.
            endpoints.MapPost("/user/subscription/bindstoresubscription", async (HttpContext context) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                var parameters = await WireFormat.ReadParamsAsync(context.Request);
                parameters.TryGetValue("identifier", out string identifier);
                if (!HoldsReceipt(identifier))
                {
                    return WireFormat.Error(StatusCodes.Status400BadRequest, ReceiptIsEmpty, "The receipt is empty");
                }
                lock (data.Sync)
                {
                    if (UserProfile.SubscriptionSecondsLeft(user) > 0)
                    {
                        return WireFormat.Error(StatusCodes.Status400BadRequest, UserHasSubscription, "The user has a subscription already");
                    }
                    // No store is asked about the receipt: whether the purchase goes through rests
                    // only on DataStore.AcceptStorePurchases, whatever the receipt holds.
                    if (!data.AcceptStorePurchases)
                    {
                        return WireFormat.Error(StatusCodes.Status400BadRequest, SubscriptionVerificationFailed, "The store did not confirm the purchase");
                    }
                    int userId = (int)user["id"];
                    // Every bound purchase gives the same fixed 30-day STANDARD subscription; the
                    // receipt's product and dates are never read.
                    data.SetSubscription(userId, BoundSubscriptionType, BoundSubscriptionLength);
                    UserProfile.Touch(user);
                    return WireFormat.Json(new JsonObject { ["userid"] = userId });
                }
            });

            // User/Subscription/TrialExtension/ExtendTrialApiGatewayOperation.cs: the campaign's
            // voucher lengthens a running trial; 204, or 422 {"code": reason, "message"}.
            endpoints.MapPost("/subscription/campaigns/{campaignId}/voucher-apply", (HttpContext context, string campaignId) =>
            {
                JsonObject user = tokens.UserOf(context.Request);
                if (user == null)
                {
                    return TokenIssuer.Unauthorized();
                }
                lock (data.Sync)
                {
                    JsonObject campaign = null;
                    foreach (JsonNode node in data.Campaigns)
                    {
                        if (node is JsonObject candidate && (string)candidate["id"] == campaignId)
                        {
                            campaign = candidate;
                        }
                    }
                    if (campaign == null)
                    {
                        return VoucherRefused("user_not_in_campaign", "The user is not in this campaign");
                    }
                    if ((bool?)campaign["expired"] == true)
                    {
                        return VoucherRefused("campaign_has_expired", "The campaign has expired");
                    }
                    JsonObject trial = user["trial"] as JsonObject;
                    string trialType = (string)trial?["type"];
                    long expiresAt = (long?)trial?["expiresAt"] ?? 0;
                    long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    if ((trialType != "TRIAL" && trialType != "TRIAL_DEVICE") || expiresAt <= now)
                    {
                        return VoucherRefused("subscription_not_in_trial", "The user has no running trial");
                    }
                    if (user["voucherCampaign"] != null)
                    {
                        return VoucherRefused("another_voucher_already_in_use", "A voucher was applied already");
                    }
                    trial["expiresAt"] = expiresAt + (long)TimeSpan.FromDays((int?)campaign["trialDays"] ?? 0).TotalSeconds;
                    user["voucherCampaign"] = campaignId;
                    UserProfile.Touch(user);
                }
                return Results.NoContent();
            });
        }

        private static bool HoldsReceipt(string identifier)
        {
            try
            {
                // Only the receipt's shape is checked. A JSON object passes if its receipt or
                // purchaseData is present and is not an empty string, so {"receipt": "x"} is
                // accepted. A null identifier parses as "" and throws, so it gives false, as does
                // malformed JSON.
                JsonObject receipt = JsonNode.Parse(identifier ?? "") as JsonObject;
                JsonNode content = receipt?["receipt"] ?? receipt?["purchaseData"];
                return content != null && !(content is JsonValue value && value.TryGetValue(out string text) && string.IsNullOrEmpty(text));
            }
            catch (JsonException)
            {
                return false;
            }
        }

        private static IResult VoucherRefused(string code, string message)
        {
            return WireFormat.Json(new JsonObject { ["code"] = code, ["message"] = message }, StatusCodes.Status422UnprocessableEntity);
        }
    }
}
