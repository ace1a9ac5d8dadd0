/*
 * A JSON cell value with its type, which defaults to "string" when not given.
 */
using Newtonsoft.Json;

internal class TableCell
{
    [JsonProperty("val")]
    public string Val { get; set; }
    [JsonProperty("type")]
    public string Type { get; set; } = "string";
}
