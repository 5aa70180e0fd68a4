using System.Collections.Generic;

/// <summary>
/// Json error as a status + error message.
/// </summary>
public class JsonError
{
    /// <summary>
    /// Gets the status.
    /// </summary>
    /// <value>The Json return status.</value>
    public JsonStatus Status
    {
        get;
        protected set;
    }

    /// <summary>
    /// Gets the error string.
    /// </summary>
    /// <value>The error string.</value>
    public string Error
    {
        get;
        protected set;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="JsonError"/> class.
    /// </summary>
    /// <param name="status">The Json return status.</param>
    /// <param name="error">The error string.</param>
    public JsonError(JsonStatus status, string error)
    {
        Status = status;

        // An Ok status always drops the message, so JsonError.None and other Ok errors carry a
        // null Error.
        Error = status == JsonStatus.Ok ? null : error;
    }

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents the current <see cref="JsonError"/>.
    /// </summary>
    /// <returns>A <see cref="System.String"/> that represents the current <see cref="JsonError"/>.</returns>
    public override string ToString()
    {
        return string.Format("{0}: {1}", Status, Error);
    }

    /// <summary>
    /// Metadata not found.
    /// </summary>
    public static readonly JsonError MetadataNotFound = new JsonError(JsonStatus.MetadataNotFound, "Metadata not found.");

    /// <summary>
    /// Shared instance that stands for "no error".
    /// </summary>
    public static readonly JsonError None = new JsonError(JsonStatus.Ok, null);
}

/// <summary>
/// Json metadata as a status + error + iv.
/// </summary>
public class JsonMetadata : IJsonMetadata
{
    /// <summary>
    /// The metadata Json property.
    /// </summary>
    public static readonly string MetadataJsonProperty = "meta";

    /// <summary>
    /// The error Json property.
    /// </summary>
    protected static readonly string ErrorJsonProperty = "errormsg";

    /// <summary>
    /// The status Json property.
    /// </summary>
    protected static readonly string StatusJsonProperty = "status";

    /// <summary>
    /// The IV Json property.
    /// </summary>
    protected static readonly string IVJsonProperty = "iv";

    /// <summary>
    /// Gets the status.
    /// </summary>
    /// <value>The Json return status.</value>
    public JsonStatus Status
    {
        get;
        protected set;
    }

    /// <summary>
    /// Gets the error string.
    /// </summary>
    /// <value>The error string.</value>
    public string Error
    {
        get;
        protected set;
    }

    /// <summary>
    /// Gets the IV string.
    /// </summary>
    /// <value>The IV string.</value>
    public string IV
    {
        get;
        protected set;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="JsonMetadata"/> class.
    /// </summary>
    /// <param name="status">The Json return status.</param>
    /// <param name="error">The error string.</param>
    /// <param name="iv">The metadata IV.</param>
    public JsonMetadata(JsonStatus status, string error, string iv)
    {
        Status = status;

        Error = status == JsonStatus.Ok ? null : error;
		
        IV = iv;
    }

    /// <summary>
    /// Maps a <see cref="System.Collections.Generic.Dictionary{System.String, System.Object}"/> to a <see cref="JsonMetadata"/>.
    /// </summary>
    /// <returns>The mapped json metadata.</returns>
    /// <param name="json">The json dictionary.</param>
    public static JsonMetadata FromJson(Dictionary<string, object> json)
    {
        if (json != null)
        {
            string iv;

            // A missing "iv" key makes the indexer throw, and that is turned into an empty IV.
            try
            {
                iv = (string)json[IVJsonProperty];
            }
            catch
            {
                // IV may not be present
                iv = string.Empty;
            }

            string error;
            // A missing or non-string "errormsg" also falls back to an empty string instead of
            // throwing.
            try
            {
                error = (string)json[ErrorJsonProperty];
            }
            catch
            {
                error = string.Empty;
            }

            // The status must be present and boxed as a long, as the JSON parser gives integers;
            // an int or a missing key throws here.
            int status = (int)((long)json[StatusJsonProperty]);

            // A null dictionary gives null rather than an error object, so callers must check for
            // it.
            return new JsonMetadata((JsonStatus)status, error, iv);
        }

        // No valid metadata, return null
        return null;
    }
}
