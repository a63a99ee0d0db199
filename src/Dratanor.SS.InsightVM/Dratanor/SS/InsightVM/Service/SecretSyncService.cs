/*
 * Pushes passwords from Secret Server into InsightVM scan credentials. For each credential id it
 * GETs the InsightVM credential and finds the Secret Server secret whose path is built from the
 * credential's name. It copies that secret's password field onto the credential's account and PUTs
 * the whole credential back. The site mode lists a site's credentials and feeds their ids through
 * the same path. Ids are processed one after another, each inside its own try, so one failure is
 * logged and the rest still run; URLs come from the injected AppSettings as Program last left
 * them.
 */
using Dratanor.SS.InsightVM.Client;
using Dratanor.SS.InsightVM.HttpHelper;
using Dratanor.SS.InsightVM.Model;
using Newtonsoft.Json;
using SecretServer.Model;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dratanor.SS.InsightVM.Service
{
    internal class SecretSyncService : ISecretSyncService
    {
        private readonly IApiClient _client;
        private readonly AppSettings _appSetting;
        public SecretSyncService(AppSettings appSetting, IApiClient client)
        {
            _client = client;
            _appSetting = appSetting;
        }

        /// <summary>
        /// Awaits each id in turn, so the calls for different ids do not overlap.
        /// </summary>
        public async Task SyncSecretsByCredentialId(int[] ids)
        {
            foreach (int CredentialId in ids)
            {
                try
                {
                    Console.WriteLine($"Processing CredentialId [id={CredentialId}]...");
                    var credentialInsightVM = await _client.MakeApiCall($"{_appSetting.InsightVM_BaseUrl.TrimEnd('/')}/{Constants.IV_Credential_Endpoint.TrimStart('/')}/{CredentialId}", HttpMethod.Get, Constants.AuthorizationScheme.Basic);
                    // An empty body means the fetch failed; if the body deserializes to null, no
                    // message is printed.
                    if (!string.IsNullOrEmpty(credentialInsightVM))
                    {
                        var ivCredential = JsonConvert.DeserializeObject<InsightVMSecretModel>(credentialInsightVM);
                        if (ivCredential != null)
                        {
                            // fetch credential from SS
                            var secretPath = string.Empty;
                            // Name "Linux Root" gives "\Linux Root", or "\Scan\Linux Root" with
                            // folder "Scan".
                            if (string.IsNullOrEmpty(_appSetting.SS_FolderPath))
                            {
                                secretPath = "\\" + ivCredential.Name;
                            }
                            else
                            {
                                secretPath = "\\" + _appSetting.SS_FolderPath + "\\" + ivCredential.Name;
                            }

                            // {0} inside the interpolated string inserts the literal 0 as the id
                            // segment, so the secret is identified by the secretPath query.
                            // EscapeDataString turns each backslash into %5C and each space into
                            // %20.
                            var credentialSecretServer = await _client.MakeApiCall($"{_appSetting.SS_BaseUrl.TrimEnd('/')}/{Constants.SS_Secret_Endpoint.TrimStart('/')}/{0}?secretPath={Uri.EscapeDataString(secretPath)}", HttpMethod.Get, Constants.AuthorizationScheme.Bearer);
                            if (!string.IsNullOrEmpty(credentialSecretServer))
                            {
                                var secretData = JsonConvert.DeserializeObject<SecretServerSecretModel>(credentialSecretServer);

                                if (secretData != null)
                                {
                                    SecretServerSecretField passwordField = secretData.FieldList.Find(x => x.Slug == "password");

                                    // Without a password field or an account, the PUT is still
                                    // sent, carrying the credential as fetched.
                                    if (passwordField != null && ivCredential.Account != null)
                                    {
                                        ivCredential.Account.Password = passwordField.ItemValue;
                                    }

                                    // Ignoring nulls and defaults drops members that are null,
                                    // zero or false from the body, such as an Id of 0; indenting
                                    // only affects whitespace.
                                    var settings = new JsonSerializerSettings
                                    {
                                        NullValueHandling = NullValueHandling.Ignore,
                                        DefaultValueHandling = DefaultValueHandling.Ignore,
                                        Formatting = Formatting.Indented
                                    };

                                    var updateBody = JsonConvert.SerializeObject(ivCredential, settings);
                                    // Uses the same URL as the first GET; any non-empty reply
                                    // counts as success.
                                    var updated = await _client.MakeApiCall($"{_appSetting.InsightVM_BaseUrl.TrimEnd('/')}/{Constants.IV_Credential_Endpoint.TrimStart('/')}/{CredentialId}", HttpMethod.Put, Constants.AuthorizationScheme.Basic, updateBody);
                                    if (!string.IsNullOrEmpty(updated))
                                    {
                                        Console.WriteLine($"The credential data [id={CredentialId}] has been successfully synchronized.");
                                    }
                                    else
                                    {
                                        Console.WriteLine($"Unable to synchronize credential data [id={CredentialId}].");
                                    }
                                }
                                else
                                {
                                    // A body that deserializes to null, such as the JSON literal
                                    // null, is printed raw.
                                    Console.WriteLine($"Response while processing credential [id={CredentialId}] : {credentialSecretServer}");
                                }
                            }
                            else
                            {
                                Console.WriteLine($"Unable to fetch secret from Secret server [" + secretPath + "]");
                            }
                        }
                    }
                    else
                    {
                        Console.WriteLine($"Unable to fetch credential from Rapid7 [id={CredentialId}]");
                    }
                }
                catch (Exception ex)
                {
                    // Covers JSON errors and a null FieldList for this id only; the loop goes on
                    // to the next id.
                    Console.WriteLine($"An error occurred while processing credential [id={CredentialId}]: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Site failures are caught per site, and credential failures inside a site are caught by
        /// the nested call, so neither stops later ids.
        /// </summary>
        public async Task SyncSecretsBySiteId(int[] ids)
        {
            foreach (int SiteId in ids)
            {
                try
                {
                    Console.WriteLine($"Processing SiteId [id={SiteId}]...");
                    // IV_Site_Credential_Endpoint is used as a format string, with the site id
                    // filling {0}.
                    var siteDetails = await _client.MakeApiCall($"{_appSetting.InsightVM_BaseUrl.TrimEnd('/')}/{string.Format(Constants.IV_Site_Credential_Endpoint, SiteId).TrimStart('/')}", HttpMethod.Get, Constants.AuthorizationScheme.Basic);
                    if (!string.IsNullOrEmpty(siteDetails))
                    {
                        var credentials = JsonConvert.DeserializeObject<InsightVMSiteCredentialModel>(siteDetails);
                        if (credentials != null)
                        {
                            // Missing resources make this throw into the site's catch. An empty
                            // array syncs nothing but still reports the site as completed.
                            var credentialIds = new int[credentials.Resources.Length];

                            for (var i = 0; i < credentials.Resources.Length; i++)
                            {
                                credentialIds[i] = credentials.Resources[i].Id;
                            }

                            await SyncSecretsByCredentialId(credentialIds);
                            Console.WriteLine($"Processing of site [id={SiteId}] is completed.");
                        }
                        else
                        {
                            Console.WriteLine($"Response while processing site [id={SiteId}] : {siteDetails}");
                        }
                    }
                    else
                    {
                        Console.WriteLine($"Unable to fetch site credentials from Rapid7 [id={SiteId}]");
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"An error occurred while processing site [id={SiteId}]: {ex.Message}");
                }
            }
        }
    }
}
