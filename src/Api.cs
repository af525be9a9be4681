using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;

/// <summary>
/// Thrown to report that the device is offline.
/// </summary>
class OfflineException : Exception
{
    public OfflineException()
    {
    }
}

class ApiException : Exception
{
    /// <summary>
    /// Maps the service's error codes to readable messages.
    /// </summary>
    Dictionary<string, string> codes = new Dictionary<string, string>
    {
        { "alert", "An error occurred" },
        { "forbidden", "User doesn't have the required permission(s) to perform this request" },
        { "invalid_action", "Unable to perform requested action on this resource" },
        { "invalid_object", "Invalid object" },
        { "invalid_parameter", "Invalid value for parameter" },
        { "invalid_parameter_missing", "Required parameter is missing" },
        { "not_found", "The requested resource doesn't exist" },
        { "server", "Unexcepted server error occurred" },
        { "unauthorized", "Invalid API key and/or secret" },
        { "undefined", "Unexcepted error occurred" }
    };

    private string code = "";
    public string Code
    {
        get { return code; }
        // The setter stores the readable message, not the code itself, so Code returns the mapped
        // text. An unknown code is kept as given, and a null code becomes empty.
        set { string text; code = value != null && codes.TryGetValue(value, out text) ? text : (value ?? ""); }
    }

    public string Parameter { get; set; }

    public ApiException() : base()
    {
    }

    public ApiException(string message) : base(message)
    {
    }

    public ApiException(string message, Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// Code is assigned here; a server code missing from the table is kept as given while the
    /// exception is being built.
    /// </summary>
    public ApiException(string message, string code, string parameter) : this(message)
    {
        this.Code = code;
        this.Parameter = parameter;
    }
}
