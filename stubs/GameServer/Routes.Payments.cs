// Payments: the plans and their prices from the seed data, the player's subscription and the plans
// it could be upgraded to. Subscribing answers unpaid: this server takes no payment, and no request
// grants a subscription (only a test's own call to Store.GrantSubscription does).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public static partial class Routes
    {
        static void Payments(Server server)
        {
            Store store = server.Store;

            server.On("POST", "/payment/plans/ids", r =>
            {
                var ids = r.Strings("plans") ?? throw new BadRequest("'plans' is missing");
                var plans = ids.Distinct().Select(id => store.Plans.FirstOrDefault(p => (string)p["id"] == id)).Where(p => p != null);
                return Reply.Json(new JsonObject { ["plans"] = new JsonArray(plans.Select(p => Views.Copy(p)).ToArray()) });
            });

            // The plans worth more than the current one: a longer period, or all instruments instead of one.
            server.On("GET", "/users/profile/subscription", r =>
            {
                var premium = r.User.Premium;
                string current = (string)premium?["subscription-plan"];
                bool licensed = r.Bool("licensed");
                var upgrades = current == null ? new List<JsonObject>() : store.Plans.Where(p =>
                    (licensed || !(bool)p["licensed"]) && (string)p["id"] != current
                    && PeriodRank((string)p["id"]) >= PeriodRank(current)
                    && (AllInstruments((string)p["id"]) || !AllInstruments(current))
                    && (PeriodRank((string)p["id"]) > PeriodRank(current) || AllInstruments((string)p["id"]) != AllInstruments(current))).ToList();
                return Reply.Json(new JsonObject
                {
                    ["payment_method"] = (string)premium?["subscription_type"],
                    ["upgradable_plans"] = new JsonArray(upgrades.Select(p => (JsonNode)(string)p["id"]).ToArray()),
                });
            });

            Func<Request, Reply> unpaid = r =>
            {
                string plan = r.Str("plan") ?? r.Str("plan_id");
                if (plan == null || !store.Plans.Any(p => (string)p["id"] == plan))
                    return Reply.Error(400, "No such plan", new JsonObject { ["response_data"] = new JsonObject { ["error_code"] = "unknown_plan", ["error"] = "No such plan" } });
                return Reply.Error(402, "Payment declined", new JsonObject
                {
                    ["response_data"] = new JsonObject { ["error_code"] = "payment_declined", ["error"] = "This server takes no payment" },
                });
            };
            server.On("POST", "/payment/subscribe", unpaid);
            server.On("POST", "/payment/subscribe/paypal/process", unpaid);

            // The upgrade instructions go out by mail, and this server sends none.
            server.On("POST", "/payment/upgrade/mobile", r => r.User.Premium == null
                ? Reply.Error(400, "There is no subscription to upgrade")
                : Reply.Error(503, "No mail can be sent from this server"));
        }

        static int PeriodRank(string planId)
        {
            return planId.StartsWith("weekly") ? 0 : planId.StartsWith("monthly") ? 1 : 2;
        }

        static bool AllInstruments(string planId)
        {
            return planId.EndsWith("_all");
        }
    }
}
