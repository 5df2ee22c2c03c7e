using System;
using System.Collections.Generic;

// The packs sold for real money. The game adds them (BrakesGlobal.LoadCodedPacks); a pack inside its valid period
// is cached as a store product (its price and channel product id), and the packs on offer are listed from that cache.
public class PurchasePacks {
	public class Pack {
		public string productID;
		public string[] productIDs;
		public string title;
		public int price;
		public string iapId;

		internal DateTime validFrom = DateTime.MinValue;
		internal DateTime validTil = DateTime.MaxValue;

		public void SetValidPeriod(DateTime from, DateTime til) {
			validFrom = from;
			validTil = til;
		}
	}

	public class Package {
		public string KEY;
		public string Text;
	}

	public static PurchasePacks instance;

	// the packs on offer now
	public List<Package> Packages = new List<Package>();

	static List<Pack> packs = new List<Pack>();

	public static void AddPack(Pack pack) {
		packs.RemoveAll(p => p.productID == pack.productID);
		packs.Add(pack);

		DateTime now = DateTime.Now;
		if (now < pack.validFrom || now > pack.validTil)
			return;

		StoreProduct product = new StoreProduct();
		product.productIdentifier = pack.productID;
		product.localizedTitle = pack.title;
		product.price = "¥" + pack.price;
		product.priceCurrencyCode = "CNY";
		product.priceAmountMicros = pack.price * 1000000L;
		product.validTil = pack.validTil;
		product.iapId = pack.iapId;
		StoreManager.FakeCacheProduct(product, pack.productID);
	}

	public static void LoadAllFromCache() {
		instance = new PurchasePacks();

		DateTime now = DateTime.Now;
		foreach (Pack pack in packs) {
			StoreProduct product = StoreManager.GetCachedProductInfo(pack.productID, now);
			if (product == null)
				continue;

			Package package = new Package();
			package.KEY = product.productIdentifier;
			package.Text = product.localizedTitle;
			instance.Packages.Add(package);
		}
	}

	public static Pack GetPackFromPackProductID(string productID) {
		return packs.Find(p => p.productID == productID);
	}

	public static string[] GetPackIDs() {
		return packs.ConvertAll(p => p.productID).ToArray();
	}
}
