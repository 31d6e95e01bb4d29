/// <summary>
/// Tags a life transmission as sent, sent back or asked for.
/// </summary>
public enum LifeTransmissionType
{
    Sent, SentBack, Asked
}
