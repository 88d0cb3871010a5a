/// <summary>
/// Region of a market or ship. Only oversea (America) has a meaning; europe is 0, so a market
/// without the key lies in Europe.
/// </summary>
public enum economicAera
{
    europe = 0,
    oversea = 1
}
