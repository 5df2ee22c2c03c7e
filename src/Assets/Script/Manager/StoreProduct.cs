using System;

// A product as the store describes it: its identifier, texts and price, and until when that description holds.
public class StoreProduct
{
    public string productIdentifier;
    public string localizedTitle;
    public string localizedDescription;
    public string price;
    public string priceCurrencyCode;
    public long priceAmountMicros;
    public DateTime validTil;
    public string iapId;
}
