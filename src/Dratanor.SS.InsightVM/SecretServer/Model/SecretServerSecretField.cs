/*
 * Maps one entry of a secret's items list; the callers find entries by Slug, such as "username",
 * "password" or "url", and read ItemValue.
 */
using Newtonsoft.Json;

namespace SecretServer.Model
{
    public class SecretServerSecretField
    {
        [JsonProperty("itemId")]
        public int ItemId { get; set; }
        /// <summary>
        /// Typed as object, so any JSON token here deserializes without conversion.
        /// </summary>
        [JsonProperty("fileAttachmentId")]
        public object FileAttachmentId { get; set; }
        [JsonProperty("filename")]
        public object Filename { get; set; }
        /// <summary>
        /// Holds the field's text, including password values.
        /// </summary>
        [JsonProperty("itemValue")]
        public string ItemValue { get; set; }
        [JsonProperty("fieldId")]
        public int FieldId { get; set; }
        [JsonProperty("fieldName")]
        public string FieldName { get; set; }
        [JsonProperty("slug")]
        public string Slug { get; set; }
        [JsonProperty("fieldDescription")]
        public string FieldDescription { get; set; }
        [JsonProperty("isFile")]
        public bool IsFile { get; set; }
        [JsonProperty("isNotes")]
        public bool IsNotes { get; set; }
        [JsonProperty("isPassword")]
        public bool IsPassword { get; set; }
    }
}
