/*
 * Finds the stock record of one article in one warehouse and turns each of its sale price
 * definitions into a CenovaHladinaList holding both the net and the gross price. In DEMO the
 * record comes from a packaged text file. Otherwise it comes from a GraphQL query through
 * BaseApplication.S3APIWorker for the current agenda, so that worker must already be set. On any
 * failure the method returns false with ErrorMessage set and leaves the previous CenoveHladiny in
 * place.
 */
using Newtonsoft.Json.Linq;

namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// Loads the price levels of one stock item (warehouse and article): online from the S3 API,
    /// in DEMO from the demo stock records.
    /// </summary>
    internal class CenovaHladinaHelper
    {
        public List<CenovaHladinaList> CenoveHladiny { get; private set; } = new List<CenovaHladinaList>();

        public string ErrorMessage { get; private set; } = string.Empty;

        public async Task<bool> LoadCenoveHladiny(int CisloSkladu, int CisloKmKarty)
        {
            bool Result = false;
            JToken zasoba = null;

            try
            {
                if (BaseApplication.DEMOVersion)
                {
                    using var stream = await FileSystem.OpenAppPackageFileAsync("DEMO_WarehouseStocksList.txt");
                    using var reader = new StreamReader(stream);

                    // Records are separated by "%LINE%". Each record holds a JSON reply in its
                    // second ';'-separated field.
                    foreach (string line in (await reader.ReadToEndAsync()).Split("%LINE%"))
                    {
                        JToken item = JObject.Parse(line.Split(';')[1]).SelectToken("data.warehouseStocks.items[0]");
                        // The first match wins. A missing id reads as 0, so such items match only
                        // a requested number 0.
                        if (BaseApplication.GetJTokenIntegerValue(item, "warehouse.id") == CisloSkladu && BaseApplication.GetJTokenIntegerValue(item, "articleId") == CisloKmKarty)
                        {
                            zasoba = item;
                            break;
                        }
                    }
                }
                else
                {
                    // Both numbers are ints inserted as bare text. For example, warehouse 2 and
                    // card 15 give "id: { eq: 2 }" and "id: { eq: 15 }".
                    string graphQLQuery = "{ warehouseStocks( where: { and: { warehouse: { id: { eq: #sklad# } }, article: { id: { eq: #karta# } } } } ) { items { salesVatRate definitionSalePrices { isWithVat currency { code } priceLevel { shortCut } salePrices { price sequence } } } } }"
                        .Replace("#sklad#", CisloSkladu.ToString()).Replace("#karta#", CisloKmKarty.ToString());
                    string resultData = await BaseApplication.S3APIWorker.CallAPI(graphQLQuery, BaseApplication.LoginInfo.LastAgendaID);
                    // An empty reply means CallAPI failed, and the worker's own ErrorMessage is
                    // passed on.
                    if (string.IsNullOrEmpty(resultData))
                    {
                        ErrorMessage = string.Format("Při načítání cenových hladin došlo k chybě. {0}", BaseApplication.S3APIWorker.ErrorMessage);
                        return Result;
                    }

                    // SelectToken gives null when items is empty. That case is handled as "not
                    // found" below.
                    zasoba = JObject.Parse(resultData).SelectToken("data.warehouseStocks.items[0]");
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = string.Format("Při načítání cenových hladin došlo k chybě. {0}", ex.Message);
                return Result;
            }

            if (zasoba == null)
            {
                ErrorMessage = "Skladová zásoba nebyla nalezena, cenové hladiny nelze načíst.";
                return Result;
            }

            // A missing rate reads as 0, and then the net and gross prices come out equal.
            decimal sazbaDPH = BaseApplication.GetJTokenDecimalValue(zasoba, "salesVatRate");
            // Replaced only here, after a stock record was found.
            CenoveHladiny = new List<CenovaHladinaList>();
            foreach (JToken jCenova in zasoba.SelectTokens("definitionSalePrices[*]"))
            {
                bool withVat = BaseApplication.GetJTokenBooleanValue(jCenova, "isWithVat");

                // Only the sale price row with sequence 1 is used, as on the stock card.
                decimal cena = 0;
                // When no sale price has sequence 1, the price stays 0.
                foreach (JToken jinnerCena in jCenova.SelectTokens("salePrices[*]"))
                {
                    if (BaseApplication.GetJTokenIntegerValue(jinnerCena, "sequence") == 1)
                    {
                        cena = BaseApplication.GetJTokenDecimalValue(jinnerCena, "price");
                        break;
                    }
                }

                var hladina = new CenovaHladinaList();
                hladina.Zkratka = BaseApplication.GetJTokenStringValue(jCenova, "priceLevel.shortCut");
                hladina.Mena = BaseApplication.GetJTokenStringValue(jCenova, "currency.code");
                hladina.CenaVcetneDPH = withVat;
                // Example with rate 21: a price of 121 with VAT gives a net price of 121*100/121 =
                // 100.0000 and a gross price of 121.0000. A price of 100 without VAT gives a net
                // price of 100.0000 and a gross price of 100*121/100 = 121.0000.
                hladina.CenaBDPH = BaseApplication.CalculateCena(cena, withVat, sazbaDPH, false);
                hladina.CenaSDPH = BaseApplication.CalculateCena(cena, withVat, sazbaDPH, true);
                // Adds one level per definitionSalePrices entry, in the order of the reply.
                CenoveHladiny.Add(hladina);
            }

            Result = true;
            return Result;
        }
    }
}
