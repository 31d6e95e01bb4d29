/*
 * One life request as exchanged in JSON with the lives server.
 */
using Newtonsoft.Json;

public class LifeTransmission
{
  public int id;

  public string recipient;
  public string sender;

  /// <summary>
  /// Serialized as the enum name, e.g. "Asked".
  /// </summary>
  [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
  public LifeTransmissionType type;
}
