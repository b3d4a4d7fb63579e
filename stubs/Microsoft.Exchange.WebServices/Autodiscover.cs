// Stand-in for the EWS Managed API's Autodiscover service: it answers for the mailboxes of the local mailbox
// tree (see ExchangeService) with the EWS URL in the environment variable EWS_AUTODISCOVER_URL.
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    public enum UserSettingName
    {
        ExternalMailboxServer,
    }

    public class AutodiscoverService
    {
        public AutodiscoverService(ExchangeVersion requestedServerVersion)
        {
        }

        public Uri Url { get; set; }

        public ExchangeCredentials Credentials { get; set; }

        public bool EnableScpLookup { get; set; }

        public AutodiscoverRedirectionUrlValidationCallback RedirectionUrlValidationCallback { get; set; }

        public bool PreAuthenticate { get; set; }

        public bool TraceEnabled { get; set; }

        /// <summary>
        /// ExternalMailboxServer is the configured URL when the user has a mailbox; no settings otherwise.
        /// </summary>
        public GetUserSettingsResponse GetUserSettings(string userSmtpAddress, params UserSettingName[] userSettingNames)
        {
            GetUserSettingsResponse response = new GetUserSettingsResponse();
            string url = Environment.GetEnvironmentVariable("EWS_AUTODISCOVER_URL");
            if (!string.IsNullOrEmpty(url) && ExchangeService.FindMailbox(userSmtpAddress) != null && Array.IndexOf(userSettingNames, UserSettingName.ExternalMailboxServer) >= 0)
                response.Settings[UserSettingName.ExternalMailboxServer] = url;
            return response;
        }
    }

    public class GetUserSettingsResponse
    {
        public IDictionary<UserSettingName, object> Settings { get; } = new Dictionary<UserSettingName, object>();
    }
}
