using UnityEngine;

/// <summary>
/// One line a child process wrote, on its standard output or (IsError) its error stream. Data is null
/// once that stream has ended.
/// </summary>
public readonly struct ProcessOutput
{
    public ProcessOutput(string data, bool isError)
    {
        Data = data;
        IsError = isError;
    }

    public string Data { get; }
    public bool IsError { get; }

    /// <summary>
    /// Writes the line to the log; the end of a stream writes nothing. Error lines are logged as
    /// warnings when errorsAsWarnings (tools print progress there), else as errors.
    /// </summary>
    public void Log(string prefix, bool errorsAsWarnings)
    {
        if (Data is null) return;
        var message = $"{prefix} {Data}";
        if (!IsError)
            Debug.Log(message);
        else if (errorsAsWarnings)
            Debug.LogWarning(message);
        else
            Debug.LogError(message);
    }
}
