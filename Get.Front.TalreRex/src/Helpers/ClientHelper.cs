/*
 * Links a loyalty customer record to a front API client and formats customer details for a
 * selection list. TryCreateClient reads credentials from settings and searches clients by customer
 * id. It takes the first match by membership number in the comment, then by phone. If nothing
 * matches it creates a client under a new unused Guid. It then updates the comment, gender and
 * email where they differ. Any exception is shown to the user, logged and turned into false.
 */
using Get.Front.TalreRex.Data.Dto.HttpResponses;
using Get.Front.TalreRex.Data.Interfaces.Helpers;
using Get.Front.TalreRex.Data.Interfaces.Services;
using Get.Front.BrataRex.Localization;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Get.Front.TalreRex.Helpers
{
    internal class ClientHelper : IClientHelper
    {
        private readonly ILoggerService _log;
        private readonly ISettingsHelper _settingsHelper;

        public ClientHelper(ILoggerService log, ISettingsHelper settingsHelper)
        {
            _log = log;
            _settingsHelper = settingsHelper;
        }

        /// <summary>
        /// Fills the resource format string with arguments 0 to 3: full name, membership number,
        /// mobile number and email.
        /// </summary>
        public string GetCustomerInfoAsStringForChoose(GetCustomerResponse getCustomerResponse)
        {
            var fullName = $"{getCustomerResponse.FirstName} {getCustomerResponse.LastName}";
            return string.Format(UIResources.CustomerInfoForSelected, fullName, getCustomerResponse.MembershipNumber, getCustomerResponse.MobileNo, getCustomerResponse.Email);
        }

        public bool TryCreateClient(GetCustomerResponse customerInfo, out IClient client)
        {
            client = null;

            try
            {
                // Without credentials it returns false before any search, and the client stays
                // null.
                if (!_settingsHelper.TryGetCredentials(out var credentials))
                {
                    return false;
                }

                // A null search result is treated as no matches.
                var clientsByQuery = PluginContext.Operations.SearchClients(customerInfo.CustomerId.ToString(), credentials, SearchType.EqualOrStartingFrom, ClientFields.StringFieldAll) ?? Array.Empty<IClient>();
                // Phones are compared after GetFormattedPhone on both sides, so "+1 (555)
                // 123-4567" matches "15551234567".
                client = clientsByQuery.FirstOrDefault(c => !string.IsNullOrEmpty(c.Comment) && c.Comment.Contains(customerInfo.MembershipNumber))
                            ?? clientsByQuery.FirstOrDefault(c => c.Phones.Count > 0 && c.Phones.Any(p => GetFormattedPhone(p.Value).Equals(GetFormattedPhone(customerInfo.MobileNo))));

                if (client is null)
                {
                    var clientId = Guid.NewGuid();
                    // Draws Guids until no existing client has that id.
                    while (PluginContext.Operations.TryGetClientById(clientId) != null)
                    {
                        clientId = Guid.NewGuid();
                    }

                    var name = $"{customerInfo.FirstName} {customerInfo.LastName}";
                    var phones = new List<PhoneDto>
                    {
                        new PhoneDto
                        {
                            IsMain = true,
                            PhoneValue = customerInfo.MobileNo
                        }
                    };

                    client = PluginContext.Operations.CreateClient(clientId, name, phones, customerInfo.CustomerId.ToString(), DateTime.Now, credentials);
                }

                // The comment is rewritten as "membership;\nplan;" when it is empty or lacks
                // either value.
                if (string.IsNullOrEmpty(client.Comment) || !client.Comment.Contains(customerInfo.MembershipNumber) || !client.Comment.Contains(customerInfo.PlanDescription))
                {
                    var commentForChanging = $"{customerInfo.MembershipNumber};\n{customerInfo.PlanDescription};";
                    PluginContext.Operations.ChangeClientComment(commentForChanging, client, credentials);
                }

                var gender = GetGender(customerInfo.Gender);
                if (!client.Gender.Equals(gender))
                {
                    // The client is read again by id before the change, so the call gets the
                    // record as it stands after the earlier update.
                    client = PluginContext.Operations.GetClientById(client.Id);
                    PluginContext.Operations.ChangeClientGender(gender, client, credentials);
                }

                // The email is added only when one is given and no stored email equals it exactly;
                // the comparison is case-sensitive.
                if (!string.IsNullOrEmpty(customerInfo.Email) && !client.Emails.Any(email => email.Value.Equals(customerInfo.Email)))
                {
                    var emails = new List<EmailDto>(1)
                    {
                        new EmailDto
                        {
                            IsMain = true,
                            Comment = string.Empty,
                            EmailValue = customerInfo.Email
                        }
                    };

                    client = PluginContext.Operations.GetClientById(client.Id);
                    PluginContext.Operations.ChangeClientEmails(emails, client, credentials);
                }

                return client != null;
            }
            catch (Exception ex)
            {
                // The client out value may already hold a found or created client when false is
                // returned here.
                PluginContext.Operations.AddErrorMessage(UIResources.FailedCreateClient, UIResources.LoyaltyServiceName);
                _log.Error("Failed creating client in Syrve.", ex);
                return false;
            }
        }

        private Gender GetGender(string gender)
        {
            // The match ignores case; input that does not parse gives default(Gender), the enum's
            // zero value.
            return Enum.TryParse<Gender>(gender, true, out var result) ? result : default;
        }

        private string GetFormattedPhone(string phone)
        {
            // Removes only spaces, dashes, plus signs and parentheses; any other characters stay.
            return phone
                    .Replace(" ", string.Empty)
                    .Replace("-", string.Empty)
                    .Replace("+", string.Empty)
                    .Replace("(", string.Empty)
                    .Replace(")", string.Empty);
        }
    }
}
