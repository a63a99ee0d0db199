/*
 * Maps a Secret Server secret response. The shown callers read only FieldList, so the other
 * members matter only in that a value of the wrong JSON type makes deserialization throw.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SecretServer.Model
{
    public class SecretServerSecretModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("secretTemplateId")]
        public int SecretTemplateId { get; set; }
        /// <summary>
        /// Nullable, so a JSON null folder deserializes; the plain int members fail deserialization
        /// on null.
        /// </summary>
        [JsonProperty("folderId")]
        public int? FolderId { get; set; }
        [JsonProperty("active")]
        public bool Active { get; set; }
        /// <summary>
        /// Bound from the "items" array. It is null when the response has no items, and the
        /// callers' Find calls then throw into their catch blocks.
        /// </summary>
        [JsonProperty("items")]
        public List<SecretServerSecretField> FieldList { get; set; }
        [JsonProperty("launcherConnectAsSecretId")]
        public int LauncherConnectAsSecretId { get; set; }
        [JsonProperty("checkOutMinutesRemaining")]
        public int CheckOutMinutesRemaining { get; set; }
        /// <summary>
        /// Unlike its neighbours the name is capitalised, but Newtonsoft falls back to a
        /// case-insensitive match, so "checkedOut" still binds.
        /// </summary>
        [JsonProperty("CheckedOut")]
        public bool CheckedOut { get; set; }
        [JsonProperty("checkOutUserDisplayName")]
        public string CheckOutUserDisplayName { get; set; }
        [JsonProperty("checkOutUserId")]
        public int CheckOutUserId { get; set; }
        [JsonProperty("isRestricted")]
        public bool IsRestricted { get; set; }
        [JsonProperty("isOutOfSync")]
        public bool IsOutOfSync { get; set; }
        [JsonProperty("outOfSyncReason")]
        public string OutOfSyncReason { get; set; }
        [JsonProperty("autoChangeEnabled")]
        public bool AutoChangeEnabled { get; set; }
        /// <summary>
        /// Typed as object, so whatever token the server sends is kept as it is.
        /// </summary>
        [JsonProperty("autoChangeNextPassword")]
        public object AutoChangeNextPassword { get; set; }
        [JsonProperty("requiresApprovalForAccess")]
        public bool RequiresApprovalForAccess { get; set; }
        [JsonProperty("requiresComment")]
        public bool RequiresComment { get; set; }
        [JsonProperty("checkOutEnabled")]
        public bool CheckOutEnabled { get; set; }
        [JsonProperty("checkOutIntervalMinutes")]
        public int CheckOutIntervalMinutes { get; set; }
        [JsonProperty("checkOutChangePasswordEnabled")]
        public bool CheckOutChangePasswordEnabled { get; set; }
        [JsonProperty("proxyEnabled")]
        public bool ProxyEnabled { get; set; }
        [JsonProperty("sessionRecordingEnabled")]
        public bool SessionRecordingEnabled { get; set; }
        [JsonProperty("restrictSshCommands")]
        public bool RestrictSshCommands { get; set; }
        [JsonProperty("allowOwnersUnrestrictedSshCommands")]
        public bool AllowOwnersUnrestrictedSshCommands { get; set; }
        [JsonProperty("isDoubleLock")]
        public bool IsDoubleLock { get; set; }
        /// <summary>
        /// Has the same capitalised name as CheckedOut and binds through the same case-insensitive
        /// fallback.
        /// </summary>
        [JsonProperty("DoubleLockId")]
        public int DoubleLockId { get; set; }
        [JsonProperty("enableInheritPermissions")]
        public bool EnableInheritPermissions { get; set; }
        [JsonProperty("passwordTypeWebScriptId")]
        public int PasswordTypeWebScriptId { get; set; }
        [JsonProperty("siteId")]
        public int SiteId { get; set; }
        [JsonProperty("enableInheritSecretPolicy")]
        public bool EnableInheritSecretPolicy { get; set; }
        [JsonProperty("secretPolicyId")]
        public int SecretPolicyId { get; set; }
        [JsonProperty("lastHeartBeatStatus")]
        public string LastHeartBeatStatus { get; set; }
        /// <summary>
        /// Null when the secret has never had a heartbeat check.
        /// </summary>
        [JsonProperty("lastHeartBeatCheck")]
        public DateTime? LastHeartBeatCheck { get; set; }
        [JsonProperty("failedPasswordChangeAttempts")]
        public int FailedPasswordChangeAttempts { get; set; }
        /// <summary>
        /// Null when the password has never been changed.
        /// </summary>
        [JsonProperty("lastPasswordChangeAttempt")]
        public DateTime? LastPasswordChangeAttempt { get; set; }
        [JsonProperty("secretTemplateName")]
        public string SecretTemplateName { get; set; }
        /// <summary>
        /// The elements stay untyped objects.
        /// </summary>
        [JsonProperty("responseCodes")]
        public List<object> ResponseCodes { get; set; }
    }
}
