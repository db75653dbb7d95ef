/// <summary>What a card's event is about: the card that acts and the card it acts on.</summary>
public class ProcCtx
{
	public Card source;
	public Card target;
}
