/// <summary>
/// One trade instruction for a good; CreateBackup copies good, type, amount and maxPrice into a new
/// object but leaves uiItem unset.
/// </summary>
public class TradeAction : SerializableNoMonoBehaviour
{
	public enum ActionType
	{
		Buy,
		Sell,
		StoreInKontor,
		RetrieveFromKontor
	}

	public goodId good;

	public ActionType actionType;

	public int amount;

	public float maxPrice;

	public TradeActionItem uiItem { get; set; }

	public TradeAction CreateBackup()
	{
		return new TradeAction
		{
			good = good,
			actionType = actionType,
			amount = amount,
			maxPrice = maxPrice
		};
	}
}
