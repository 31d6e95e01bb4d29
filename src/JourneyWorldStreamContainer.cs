/// <summary>
/// Links a pooled world tile to its world index, or -1.
/// </summary>
public class JourneyWorldStreamContainer
{
	public JourneyWorld journeyWorld;
	public int associatedTo = -1;
}
