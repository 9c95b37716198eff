/*
 * Sends the cart held by a ShoppingCartWorker to a remote accounting system over its GraphQL API
 * as a received order. SendToMoney runs a fixed chain of steps: confirm the import transfer
 * definition, fill missing postal codes, resolve each item's warehouse and article GUIDs, create
 * or update the customer and end-recipient companies, and finally send the order mutation. The
 * first step that fails stops the chain and leaves its text in ErrorMessage. Every step reads and
 * writes the same cart through CurrentWorker and persists it through CurrentWorker.Save or a
 * direct SQLite update, so later steps use values that earlier ones filled in. Mutations are built
 * as XML trees with GraphQLXmlDocumentBuilder and converted to query text, and responses are read
 * with Json.NET; CheckMoneyDoklad separately looks up an order already sent under the cart's
 * identifier.
 */
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using System.Xml;

namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// Třída pro odeslání obsahu košíku do Money
    /// </summary>
    internal class ShoppingCartSender
    {
        #region Construct

        /// <summary>
        /// Stores the worker whose CurrentShoppingCart and Items all the methods read and modify.
        /// No remote call happens here; the checks run only when SendToMoney or CheckMoneyDoklad is
        /// awaited.
        /// </summary>
        public ShoppingCartSender(ShoppingCartWorker CurrentWorker)
        {
            this.CurrentWorker = CurrentWorker;
        }

        #endregion

        #region Public

        /// <summary>
        /// Pracovní objekt s košíkem
        /// </summary>
        public ShoppingCartWorker CurrentWorker { get; set; }

        /// <summary>
        /// Chybová hláška
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Odeslání dokladu do Money
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendToMoney()
        {
            bool Result = false;
            // The order of these steps matters. The transfer definition must exist before any
            // mutation that names it is sent. CheckPSC fills postal codes before
            // AddOrUpdateMoneyAdresy may copy them into the end-recipient fields. CheckPolozky
            // stores the item GUIDs that the order mutation writes into every item.
            if (!await CheckMoneyXMLDef())
            {
                return Result;
            }
            if (!await CheckPSC())
            {
                return Result;
            }
            if (!await CheckPolozky())
            {
                return Result;
            }
            // Companies are written before the order because the order's partnerAddress and
            // deliveryAddress carry the GUIDs that this step may generate and save into the cart.
            if (!await AddOrUpdateMoneyAdresy())
            {
                return Result;
            }
            // If this last step fails, the work of the earlier steps stays in place: saved postal
            // codes, updated item GUIDs and any company already written remotely are not rolled
            // back.
            if (!await SendToMoneyEx())
            {
                return Result;
            }
            Result = true;
            return Result;
        }

        /// <summary>
        /// Zkontroluje číslo objednávky v Money, pokud je zadáno
        /// </summary>
        /// <returns>Vrátí číslo externího dokladu nebo null při chybě, prázdný string pro nenalezený doklad, jinak je nalezen</returns>
        public async Task<string?> CheckMoneyDoklad()
        {
            string? Result = null;
            // The identifier is placed inside a quoted GraphQL string, so backslashes are doubled
            // first and quotes escaped second. For example, a"b becomes a\"b. In the reverse order
            // the backslash added before the quote would be doubled as well, giving a\\"b, which
            // ends the string early. A null identifier is treated as an empty one.
            string MoneyIdentifikator = (CurrentWorker.CurrentShoppingCart.MoneyIdentifikator ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
            // Filters on receivedDocumentNumber, the same field CreateMutationQuery_Doklad fills
            // from MoneyIdentifikator, so an order sent earlier from this cart can be found again.
            // totalCount separates "not found" from "found", and the items give the number, id and
            // year.
            string SQL = "{ receivedOrders(where: { receivedDocumentNumber: { eq: \"#MoneyIdentifikator#\" } }) { totalCount  items { documentNumber id year } } }".Replace("#MoneyIdentifikator#", MoneyIdentifikator);
            string JSONData = await BaseApplication.S3APIWorker.CallAPI(SQL, BaseApplication.LoginInfo.LastAgendaID);
            // An empty reply from CallAPI is treated as a failed call, and the API worker's own
            // ErrorMessage is appended to the message.
            if (string.IsNullOrEmpty(JSONData))
            {
                this.ErrorMessage = string.Format("Při ověřování objednávky v Money došlo k chybě. {0}", BaseApplication.S3APIWorker.ErrorMessage);
                return Result;
            }
            JToken? JSONToken = null;
            try
            {
                // Parse throws on text that is not a JSON object, which is caught below.
                // SelectToken returns null when data.receivedOrders is missing, which is handled
                // by the null check that follows.
                JSONToken = JObject.Parse(JSONData).SelectToken("data.receivedOrders");
            }
            catch (Exception ex)
            {
                this.ErrorMessage = string.Format("Při parsování dat (ověřování objednávky v Money) došlo k chybě. {0}", ex.Message);
                return Result;
            }
            if (JSONToken == null)
            {
                this.ErrorMessage = "Při ověřování objednávky v Money došlo k chybě, server nevrátil žádnou odpověď.";
                return Result;
            }
            // A count of zero gives an empty string rather than null, so callers can tell "no such
            // order" apart from an error.
            if (BaseApplication.GetJTokenIntegerValue(JSONToken, "totalCount") == 0)
            {
                Result = string.Empty;
                return Result;
            }
            // Only the first matching order is used; if the filter matches several, the others are
            // ignored.
            string DocumentNumber = BaseApplication.GetJTokenStringValue(JSONToken, "items[0].documentNumber");
            int MoneyCislo = BaseApplication.GetJTokenIntegerValue(JSONToken, "items[0].id");
            int MoneyYear = BaseApplication.GetJTokenIntegerValue(JSONToken, "items[0].year");
            this.CurrentWorker.CurrentShoppingCart.MoneyDoklad = DocumentNumber;
            this.CurrentWorker.CurrentShoppingCart.MoneyCislo = MoneyCislo;
            this.CurrentWorker.CurrentShoppingCart.MoneyYear = MoneyYear;
            // The number, id, year and the Overeno state are stored together and saved in one
            // call. If the save fails the method returns null even though the order was found
            // remotely.
            this.CurrentWorker.CurrentShoppingCart.Stav = (int)ShoppingCartStavType.Overeno;
            if (!await this.CurrentWorker.Save())
            {
                this.ErrorMessage = this.CurrentWorker.ErrorMessage;
                return Result;
            }
            // On success the result is the remote document number, which is also now stored in
            // MoneyDoklad.
            Result = DocumentNumber;
            return Result;
        }

        #endregion

        #region Private

        /// <summary>
        /// Odeslání dokladu do Money - mutace createReceivedOrder
        /// </summary>
        /// <returns>true = odesláno v pořádku</returns>
        async Task<bool> SendToMoneyEx()
        {
            bool Result = false;
            string Query = string.Empty;
            string FunctionName = string.Empty;
            // The mutation name comes back through FunctionName, so the response path read below
            // always matches the mutation that was built.
            if (!CreateMutationQuery_Doklad(out Query, out FunctionName))
            {
                return Result;
            }
            // The order is sent to the agenda last chosen at login, LoginInfo.LastAgendaID, which
            // is the same agenda used by every other query in this class.
            string JSONData = await BaseApplication.S3APIWorker.CallAPI(Query, BaseApplication.LoginInfo.LastAgendaID);
            if (string.IsNullOrEmpty(JSONData))
            {
                this.ErrorMessage = string.Format("Při odesílání dokladu došlo k chybě. {0}", BaseApplication.S3APIWorker.ErrorMessage);
                return Result;
            }
            JToken? JSONToken = null;
            try
            {
                // The result sits under data.createReceivedOrder; a missing node gives a null
                // token instead of an exception.
                JSONToken = JObject.Parse(JSONData).SelectToken(string.Format("data.{0}", FunctionName));
            }
            catch (Exception ex)
            {
                this.ErrorMessage = string.Format("Při parsování dat dokladu došlo k chybě. {0}", ex.Message);
                return Result;
            }
            if (JSONToken == null)
            {
                this.ErrorMessage = "Při ověřování dokladu došlo k chybě, server nevrátil žádnou odpověď.";
                return Result;
            }
            // isSuccess is one of the ReturnValues fields requested in the mutation. A false value
            // fails the send without any detail from the server.
            if (!BaseApplication.GetJTokenBooleanValue(JSONToken, "isSuccess"))
            {                
                this.ErrorMessage = "Při přenosu dokladu do Money došlo k chybě.";
                return Result;
            }
            // The Odeslano state is set only after the server reports success, and it is persisted
            // straight away. If Save fails, the order exists remotely while the stored state does
            // not show it.
            this.CurrentWorker.CurrentShoppingCart.Stav = (int)ShoppingCartStavType.Odeslano;
            if (!await this.CurrentWorker.Save())
            {
                this.ErrorMessage = this.CurrentWorker.ErrorMessage;
                return Result;
            }
            Result = true;
            return Result;
        }

        /// <summary>
        /// Vytvoří řetězec pro odeslání dat přes GraphQL API - vrací true při úspěchu
        /// </summary>
        /// <returns></returns>
        bool CreateMutationQuery_Doklad(out string ResultQuery, out string FunctionName)
        {
            ResultQuery = string.Empty;
            // FunctionName is both the mutation that is called and the JSON key SendToMoneyEx
            // reads from the response.
            FunctionName = "createReceivedOrder";
            string NodeNameRecord = "receivedOrder";
            // The builder holds an XML tree whose element nesting mirrors the GraphQL structure;
            // Convert turns it into query text at the end.
            MoneyS3.GraphQLXmlDocumentBuilder XmlBuilder = new MoneyS3.GraphQLXmlDocumentBuilder();
            XmlNode mutation = XmlBuilder.CreateXMLNode("mutation");
            XmlBuilder.XMLDoc.AppendChild(mutation);
            // The function node takes the receivedOrder object and the definitionXMLTransfer node
            // as its two children.
            XmlNode newFunction = XmlBuilder.CreateXMLNodeAsFunction(FunctionName);
            mutation.AppendChild(newFunction);
            XmlNode mutationObject = XmlBuilder.CreateXMLNode(NodeNameRecord);
            newFunction.AppendChild(mutationObject);
            // The receivedDocumentNumber written here is the value CheckMoneyDoklad later searches
            // on.
            XmlBuilder.CreateXMLNodeWithValue("receivedDocumentNumber", CurrentWorker.CurrentShoppingCart.MoneyIdentifikator, mutationObject);
            XmlBuilder.CreateXMLNodeWithValue("variableSymbol", CurrentWorker.CurrentShoppingCart.VarSymbol, mutationObject);
            XmlBuilder.CreateXMLNodeWithValue("paymentMethod", CurrentWorker.CurrentShoppingCart.ZpusobPlatby, mutationObject);
            // The issue date is the local clock time at the moment of sending, not a date stored
            // in the cart.
            XmlBuilder.CreateXMLNodeWithValue("dateOfIssue", MoneyS3.GraphQLXmlDocumentBuilder.GetDateGraphQLValue(DateTime.Now), mutationObject);
            XmlBuilder.CreateXMLNodeWithValue("documentType", CurrentWorker.CurrentShoppingCart.MoneyTypOP, mutationObject);
            // Line breaks in the note are replaced with spaces, so "a\nb" is sent as "a b".
            XmlBuilder.CreateXMLNodeWithValue("note", CurrentWorker.CurrentShoppingCart.Poznamka.Replace("\n", " "), mutationObject);
            // The extra true argument is passed only for non-text values here and in the items
            // (this flag, amounts, price type, VAT rate, prices and discount), while text fields
            // leave it out.
            XmlBuilder.CreateXMLNodeWithValue("isNoteDisplayed", "true", mutationObject, true);

            // Centre, job order and operation are referenced by shortCut. The cart-level values
            // set here are set again for each item further down.
            XmlNode centre = XmlBuilder.CreateXMLNode("centre");
            mutationObject.AppendChild(centre);
            XmlBuilder.CreateXMLNodeWithValue("shortCut", CurrentWorker.CurrentShoppingCart.Stredisko, centre);

            XmlNode jobOrder = XmlBuilder.CreateXMLNode("jobOrder");
            mutationObject.AppendChild(jobOrder);
            XmlBuilder.CreateXMLNodeWithValue("shortCut", CurrentWorker.CurrentShoppingCart.Zakazka, jobOrder);

            XmlNode operation = XmlBuilder.CreateXMLNode("operation");
            mutationObject.AppendChild(operation);
            XmlBuilder.CreateXMLNodeWithValue("shortCut", CurrentWorker.CurrentShoppingCart.Cinnost, operation);

            // partnerAddress identifies the customer company, and the code fills its business and
            // billing address from the same Adresa* fields.
            XmlNode partnerAddress = XmlBuilder.CreateXMLNode("partnerAddress");
            mutationObject.AppendChild(partnerAddress);
            // The guid is sent only when AdresaGUID differs from the all-zero GUID text, and then
            // it is sent in braces and upper case. A GUID generated by AddOrUpdateMoneyAdresy for
            // a new company ends up here in that form.
            if (CurrentWorker.CurrentShoppingCart.AdresaGUID != "00000000-0000-0000-0000-000000000000")
            {
                XmlBuilder.CreateXMLNodeWithValue("guid", "{" + CurrentWorker.CurrentShoppingCart.AdresaGUID.ToUpper() + "}", partnerAddress);                
            }
            XmlBuilder.CreateXMLNodeWithValue("identificationNumber", CurrentWorker.CurrentShoppingCart.AdresaICO, partnerAddress);
            XmlBuilder.CreateXMLNodeWithValue("vatIdentificationNumber", CurrentWorker.CurrentShoppingCart.AdresaDIC, partnerAddress);
            XmlBuilder.CreateXMLNodeWithValue("email", CurrentWorker.CurrentShoppingCart.AdresaEmail, partnerAddress);
            XmlBuilder.CreateXMLNodeWithValue("phoneNumber", CurrentWorker.CurrentShoppingCart.AdresaTelefon, partnerAddress);

            // The business address and the billing address below receive identical values. The
            // postal code sits in its own municipalityPostalCode child, while municipality and
            // countryName sit directly under the address.
            XmlNode businessAddress = XmlBuilder.CreateXMLNode("businessAddress");
            partnerAddress.AppendChild(businessAddress);
            XmlBuilder.CreateXMLNodeWithValue("name", CurrentWorker.CurrentShoppingCart.AdresaNazev, businessAddress);
            XmlBuilder.CreateXMLNodeWithValue("street", CurrentWorker.CurrentShoppingCart.AdresaUlice, businessAddress);
            XmlNode municipalityPostalCode = XmlBuilder.CreateXMLNode("municipalityPostalCode");
            businessAddress.AppendChild(municipalityPostalCode);
            XmlBuilder.CreateXMLNodeWithValue("postalCode", CurrentWorker.CurrentShoppingCart.AdresaPSC, municipalityPostalCode);
            XmlBuilder.CreateXMLNodeWithValue("municipality", CurrentWorker.CurrentShoppingCart.AdresaMisto, businessAddress);
            XmlBuilder.CreateXMLNodeWithValue("countryName", CurrentWorker.CurrentShoppingCart.AdresaStat, businessAddress);

            XmlNode billingAddress = XmlBuilder.CreateXMLNode("billingAddress");
            partnerAddress.AppendChild(billingAddress);
            XmlBuilder.CreateXMLNodeWithValue("name", CurrentWorker.CurrentShoppingCart.AdresaNazev, billingAddress);
            XmlBuilder.CreateXMLNodeWithValue("street", CurrentWorker.CurrentShoppingCart.AdresaUlice, billingAddress);
            municipalityPostalCode = XmlBuilder.CreateXMLNode("municipalityPostalCode");
            billingAddress.AppendChild(municipalityPostalCode);
            XmlBuilder.CreateXMLNodeWithValue("postalCode", CurrentWorker.CurrentShoppingCart.AdresaPSC, municipalityPostalCode);
            XmlBuilder.CreateXMLNodeWithValue("municipality", CurrentWorker.CurrentShoppingCart.AdresaMisto, billingAddress);
            XmlBuilder.CreateXMLNodeWithValue("countryName", CurrentWorker.CurrentShoppingCart.AdresaStat, billingAddress);

            // The outer deliveryAddress may carry the end recipient's guid, and the nested
            // deliveryAddress of the same name carries the name and address lines.
            XmlNode deliveryAddress = XmlBuilder.CreateXMLNode("deliveryAddress");
            mutationObject.AppendChild(deliveryAddress);
            // When AddOrUpdateMoneyAdresy created a new customer, KonPrijGUID was set to the same
            // GUID, so this delivery address points at that new company.
            if (CurrentWorker.CurrentShoppingCart.KonPrijGUID != "00000000-0000-0000-0000-000000000000")
            {
                XmlBuilder.CreateXMLNodeWithValue("guid", "{" + CurrentWorker.CurrentShoppingCart.KonPrijGUID.ToUpper() + "}", deliveryAddress);
            }            
            XmlNode deliveryAddressX = XmlBuilder.CreateXMLNode("deliveryAddress");
            deliveryAddress.AppendChild(deliveryAddressX);
            XmlBuilder.CreateXMLNodeWithValue("name", CurrentWorker.CurrentShoppingCart.KonPrijNazev, deliveryAddressX);
            XmlBuilder.CreateXMLNodeWithValue("street", CurrentWorker.CurrentShoppingCart.KonPrijUlice, deliveryAddressX);
            municipalityPostalCode = XmlBuilder.CreateXMLNode("municipalityPostalCode");
            deliveryAddressX.AppendChild(municipalityPostalCode);
            XmlBuilder.CreateXMLNodeWithValue("postalCode", CurrentWorker.CurrentShoppingCart.KonPrijPSC, municipalityPostalCode);
            XmlBuilder.CreateXMLNodeWithValue("municipality", CurrentWorker.CurrentShoppingCart.KonPrijMisto, deliveryAddressX);
            XmlBuilder.CreateXMLNodeWithValue("countryName", CurrentWorker.CurrentShoppingCart.KonPrijStat, deliveryAddressX);
            string ArrayItems = "items";
            // The items array node comes out as a GraphQL list, with one unnamed object per cart
            // item.
            XmlNode itemArray = XmlBuilder.CreateXMLNodeAsArray(ArrayItems);
            mutationObject.AppendChild(itemArray);
            // Items are sent in the order the worker holds them. An empty cart yields an empty
            // items list, because nothing here stops it.
            foreach (ShoppingCartItem Item in this.CurrentWorker.Items)
            {
                // The element name "item" is only a placeholder, because this node is created as
                // an empty-name node inside the list.
                XmlNode ItemNode = XmlBuilder.CreateXMLNodeAsEmptyName("item");
                itemArray.AppendChild(ItemNode);
                XmlBuilder.CreateXMLNodeWithValue("description", Item.Popis, ItemNode);
                XmlBuilder.CreateXMLNodeWithValue("note", Item.Poznamka.Replace("\n", " "), ItemNode);
                // Numeric values go through GetDecimalGraphQLValue, which gives the number text
                // used in the query.
                XmlBuilder.CreateXMLNodeWithValue("amount", MoneyS3.GraphQLXmlDocumentBuilder.GetDecimalGraphQLValue(Item.PocetMJ), ItemNode, true);
                // TypCeny is stored as a number and cast to MoneyTypCeny before BaseApplication
                // turns it into the API's price type value.
                XmlBuilder.CreateXMLNodeWithValue("priceType", BaseApplication.GetPriceTypeGraphQLValue((MoneyTypCeny)Item.TypCeny), ItemNode, true);
                XmlBuilder.CreateXMLNodeWithValue("vatRate", MoneyS3.GraphQLXmlDocumentBuilder.GetDecimalGraphQLValue(Item.SazbaDPH), ItemNode, true);
                XmlBuilder.CreateXMLNodeWithValue("unitPriceHc", MoneyS3.GraphQLXmlDocumentBuilder.GetDecimalGraphQLValue(Item.CenaMJ), ItemNode, true);
                XmlBuilder.CreateXMLNodeWithValue("discountPercentage", MoneyS3.GraphQLXmlDocumentBuilder.GetDecimalGraphQLValue(Item.Sleva), ItemNode, true);

                centre = XmlBuilder.CreateXMLNode("centre");
                ItemNode.AppendChild(centre);
                XmlBuilder.CreateXMLNodeWithValue("shortCut", Item.Stredisko, centre);

                jobOrder = XmlBuilder.CreateXMLNode("jobOrder");
                ItemNode.AppendChild(jobOrder);
                XmlBuilder.CreateXMLNodeWithValue("shortCut", Item.Zakazka, jobOrder);

                operation = XmlBuilder.CreateXMLNode("operation");
                ItemNode.AppendChild(operation);
                XmlBuilder.CreateXMLNodeWithValue("shortCut", Item.Cinnost, operation);

                // The price level is referenced by the item's HladinaZkratka shortCut.
                XmlNode priceLevel = XmlBuilder.CreateXMLNode("priceLevel");
                ItemNode.AppendChild(priceLevel);
                XmlBuilder.CreateXMLNodeWithValue("shortCut", Item.HladinaZkratka, priceLevel);

                XmlNode articleItem = XmlBuilder.CreateXMLNode("article");
                ItemNode.AppendChild(articleItem);
                // GUIDKmKarty and GUIDSkladu are the values CheckPolozky just took from the remote
                // stock lookup, so the article and warehouse references match the remote records
                // rather than only local numbers.
                XmlBuilder.CreateXMLNodeWithValue("guid", "{" + Item.GUIDKmKarty.ToUpper() + "}", articleItem);

                XmlNode warehouseItem = XmlBuilder.CreateXMLNode("warehouse");
                ItemNode.AppendChild(warehouseItem);
                XmlBuilder.CreateXMLNodeWithValue("guid", "{" + Item.GUIDSkladu.ToUpper() + "}", warehouseItem);
            }
            // The transfer definition shortCut MINIFRAME2 is the same one CheckMoneyXMLDef
            // confirmed exists as an IMPORT definition before any mutation is sent.
            XmlNode definitionXMLTransfer = XmlBuilder.CreateXMLNode("definitionXMLTransfer");
            newFunction.AppendChild(definitionXMLTransfer);
            XmlBuilder.CreateXMLNodeWithValue("shortCut", "MINIFRAME2", definitionXMLTransfer);

            // ReturnValues is an empty-name node whose children become the fields the mutation
            // returns; guid and isSuccess are requested, and only isSuccess is read.
            XmlNode returnvalues = XmlBuilder.CreateXMLNodeAsEmptyName("ReturnValues");
            mutation.AppendChild(returnvalues);
            XmlNode itemR = XmlBuilder.CreateXMLNodeAsEmptyValue("guid");
            returnvalues.AppendChild(itemR);
            itemR = XmlBuilder.CreateXMLNodeAsEmptyValue("isSuccess");
            returnvalues.AppendChild(itemR);

            // The method sets no false result on any path, so the check in SendToMoneyEx only
            // guards its signature.
            ResultQuery = XmlBuilder.Convert();

            return true;
        }

        /// <summary>
        /// Zkontroluje, zda není definována XML služba v modulu
        /// </summary>
        /// <returns></returns>
        async Task<bool> CheckMoneyXMLDef()
        {
            bool Result = false;

            // Counts IMPORT transfer definitions with the shortCut MINIFRAME2, the shortCut that
            // both mutations in this class name. The filter values are fixed, so nothing needs
            // escaping.
            string SQL = "{ definitionXMLTransfers( where: { shortCut: { eq: \"MINIFRAME2\" }, type: { eq: IMPORT } } ) { totalCount  } }";
            string JSONData = await BaseApplication.S3APIWorker.CallAPI(SQL, BaseApplication.LoginInfo.LastAgendaID);
            if (string.IsNullOrEmpty(JSONData))
            {
                this.ErrorMessage = string.Format("Při ověřování XML definice došlo k chybě. {0}", BaseApplication.S3APIWorker.ErrorMessage);
                return Result;
            }
            JToken? JSONToken = null;
            try
            {
                JSONToken = JObject.Parse(JSONData).SelectToken("data.definitionXMLTransfers");
            }
            catch (Exception ex)
            {
                this.ErrorMessage = string.Format("Při parsování dat došlo k chybě. {0}", ex.Message);
                return Result;
            }
            if (JSONToken == null)
            {
                this.ErrorMessage = "Při ověřování XML definice došlo k chybě, server nevrátil žádnou odpověď.";
                return Result;
            }
            // A count of zero means the definition is missing, so no mutation is attempted and the
            // chain stops here.
            if (BaseApplication.GetJTokenIntegerValue(JSONToken, "totalCount") == 0)
            {
                // This message contains HTML markup and a link, so whatever shows ErrorMessage
                // must render HTML for it to read correctly; the other messages in this class are
                // plain text.
                this.ErrorMessage = "<p><b style='color: darkorange;'>Tato funkce vyžaduje nainstalovaný Komunikační modul na serveru, kde provozujete Money S3.</b> Modul si můžete stáhnout ze stránek <a href=\"https://download.example\" target=\"_top\">download.example</a> (případně požádejte vašeho správce).</p>" +
                      "<p>Pozn.: pokud již rozšiřující modul na serveru nainstalovaný máte a přesto se zobrazuje tato chyba, není pravděpodobně aktuální agenda spárovaná s rozšiřujícím modulem. Na serveru spusťte Money S3 > na ploše aktivujte levou záložku Zásuvné moduly > klepněte na ikonu MiniFrame S3 > klepněte na tlačítko Spárovat agendu.</p>";
                return Result;
            }
            Result = true;
            return Result;
        }

        /// <summary>
        /// Přidá nebo aktualizuje adresu a konečného příjemce v Money podle nastavení košíku.
        /// </summary>
        /// <returns>true = v pořádku</returns>
        async Task<bool> AddOrUpdateMoneyAdresy()
        {
            bool Result = false;
            // When no end-recipient record is chosen and no end-recipient name was typed, the
            // customer's name, street, city, postal code, country and both identification numbers
            // are copied over, but email and phone are not. Because CheckPSC runs earlier, the
            // copied postal code may already be the one it filled in.
            if(this.CurrentWorker.CurrentShoppingCart.KonPrijCislo==0 && string.IsNullOrEmpty(this.CurrentWorker.CurrentShoppingCart.KonPrijNazev))
            {
                this.CurrentWorker.CurrentShoppingCart.KonPrijNazev = this.CurrentWorker.CurrentShoppingCart.AdresaNazev;
                this.CurrentWorker.CurrentShoppingCart.KonPrijUlice = this.CurrentWorker.CurrentShoppingCart.AdresaUlice;
                this.CurrentWorker.CurrentShoppingCart.KonPrijMisto = this.CurrentWorker.CurrentShoppingCart.AdresaMisto;
                this.CurrentWorker.CurrentShoppingCart.KonPrijPSC = this.CurrentWorker.CurrentShoppingCart.AdresaPSC;
                this.CurrentWorker.CurrentShoppingCart.KonPrijStat = this.CurrentWorker.CurrentShoppingCart.AdresaStat;
                this.CurrentWorker.CurrentShoppingCart.KonPrijICO = this.CurrentWorker.CurrentShoppingCart.AdresaICO;
                this.CurrentWorker.CurrentShoppingCart.KonPrijDIC = this.CurrentWorker.CurrentShoppingCart.AdresaDIC;
                // The copy is saved at once, so it is persisted even if nothing is sent to the
                // remote system afterwards.
                if (!await this.CurrentWorker.Save())
                {
                    this.ErrorMessage = this.CurrentWorker.ErrorMessage;
                    return Result;
                }
            }
            // DoFlag is set when any of three situations asks for remote work: a new customer is
            // to be added, an existing customer is to be updated, or an end recipient is to be
            // added to an existing customer.
            bool DoFlag = false;
            if (this.CurrentWorker.CurrentShoppingCart.AdresaCislo==0 && this.CurrentWorker.CurrentShoppingCart.PridatMoneyAdresu)
            {
                DoFlag = true;
            }
            // Example: AdresaCislo 5 with AktualizovatMoneyAdresu true sets the flag here,
            // whatever the other settings are.
            if (this.CurrentWorker.CurrentShoppingCart.AdresaCislo != 0 && this.CurrentWorker.CurrentShoppingCart.AktualizovatMoneyAdresu)
            {
                DoFlag = true;
            }
            // Example: AdresaCislo 5, AktualizovatMoneyAdresu false, KonPrijCislo 0 and
            // PridatMoneyKonPrij true set the flag only here. The else branch below then skips the
            // update and only adds the end recipient.
            if (this.CurrentWorker.CurrentShoppingCart.AdresaCislo != 0 && this.CurrentWorker.CurrentShoppingCart.KonPrijCislo==0 && this.CurrentWorker.CurrentShoppingCart.PridatMoneyKonPrij)
            {
                DoFlag = true;
            }
            // With no request to add or update, the method succeeds without saving or calling the
            // API again.
            if(!DoFlag)
            {
                //vse je v pohode, bez aktualizace adresy a kontaktnika
                Result = true;
                return Result;
            }
            // A zero AdresaCislo means the cart holds a customer that has no remote record yet.
            if (this.CurrentWorker.CurrentShoppingCart.AdresaCislo == 0)
            {
                //nova adresa v Money - pokud je nazev vyplnen
                if(string.IsNullOrEmpty(this.CurrentWorker.CurrentShoppingCart.AdresaNazev))
                {
                    // A missing customer name is not an error: the method succeeds and no company
                    // is created.
                    Result = true;
                    return Result;
                }
                // Guid.NewGuid().ToString() gives lower-case hex with hyphens and no braces;
                // SendAdresaToMoney sends it that way, while the order mutation adds braces and
                // upper-cases it.
                this.CurrentWorker.CurrentShoppingCart.AdresaGUID = Guid.NewGuid().ToString();
                // The end recipient gets the same GUID, because the new company is written with
                // the customer as its business address and the end-recipient fields as its
                // delivery address in a single record.
                this.CurrentWorker.CurrentShoppingCart.KonPrijGUID = this.CurrentWorker.CurrentShoppingCart.AdresaGUID;
                // The GUIDs are saved before the remote call, so they stay stored even if creating
                // the company then fails.
                if (!await this.CurrentWorker.Save())
                {
                    this.ErrorMessage = this.CurrentWorker.ErrorMessage;
                    return Result;
                }
                // NewAdresa mode sends the whole company: the business and billing address from
                // the customer fields, and the delivery address from the end-recipient fields.
                if(!await SendAdresaToMoney(true, false, false))
                {
                    return Result;
                }
            }
            else
            {
                // An existing customer is updated only when AktualizovatMoneyAdresu is set. The
                // end-recipient check below runs in either case.
                if (this.CurrentWorker.CurrentShoppingCart.AktualizovatMoneyAdresu)
                {
                    if (!await SendAdresaToMoney(false, false, false))
                    {
                        return Result;
                    }
                    // A separate end-recipient company is updated as well only when it is a
                    // different record from the customer. When the numbers match, the plain update
                    // already sends the delivery address.
                    if (CurrentWorker.CurrentShoppingCart.KonPrijCislo != 0 && CurrentWorker.CurrentShoppingCart.KonPrijCislo != CurrentWorker.CurrentShoppingCart.AdresaCislo)
                    {
                        if (!await SendAdresaToMoney(false, true, false))
                        {
                            return Result;
                        }
                    }
                }
                // Because of the copy at the start of this method, an empty KonPrijNazev here
                // means the customer name was empty too.
                if(this.CurrentWorker.CurrentShoppingCart.KonPrijCislo==0 && this.CurrentWorker.CurrentShoppingCart.PridatMoneyKonPrij)
                {
                    //pridani koncovehio prijemce
                    if (string.IsNullOrEmpty(this.CurrentWorker.CurrentShoppingCart.KonPrijNazev))
                    {
                        Result = true;
                        return Result;
                    }
                    // Only the end recipient gets a new GUID here; AdresaGUID keeps pointing at
                    // the existing customer.
                    this.CurrentWorker.CurrentShoppingCart.KonPrijGUID = Guid.NewGuid().ToString();
                    if (!await this.CurrentWorker.Save())
                    {
                        this.ErrorMessage = this.CurrentWorker.ErrorMessage;
                        return Result;
                    }
                    // NewKonPrij mode creates a separate company whose three addresses and contact
                    // fields all come from the end-recipient fields.
                    if (!await SendAdresaToMoney(false, false, true))
                    {
                        return Result;
                    }
                }
            }
            Result = true;
            return Result;
        }

        /// <summary>
        /// Zkontroluje, zda jsou všechny položky platné - kmenové karty a sklady.
        /// Pokud jsou položky z interní evidence, aktualizuje se dle Money - GUID.
        /// </summary>
        /// <returns>true = v pořádku</returns>
        async Task<bool> CheckPolozky()
        {
            bool Result = false;
            // With no items the loop does nothing and the method returns true.
            foreach (ShoppingCartItem Item in this.CurrentWorker.Items)
            {
                // The cancel flag is checked before each item's remote call, so a cancel takes
                // effect between items. Items already processed keep their updated GUIDs.
                if (BaseApplication.CancelFlag)
                {
                    this.ErrorMessage = "Operace byla přerušena uživatelem.";
                    return Result;
                }
                // The warehouse and article numbers are put straight into the query text as
                // numbers. The stock record joining them supplies both GUIDs at once and proves
                // the article is held in that warehouse.
                string SQL = "{ warehouseStocks( where: { and: { warehouse: { id: { eq: #cisloskladu# } }, article: { id: { eq: #cislokmkarty# } } } } ) {  items {  warehouse { guid } article { guid } }  } }".Replace("#cisloskladu#", Item.CisloSkladu.ToString()).Replace("#cislokmkarty#", Item.CisloKmKarty.ToString());
                JToken? JSONToken = null;                
                string JSONData = await BaseApplication.S3APIWorker.CallAPI(SQL, BaseApplication.LoginInfo.LastAgendaID);
                if (string.IsNullOrEmpty(JSONData))
                {
                    this.ErrorMessage = string.Format("Při načítání kmenové karty došlo k chybě (Empty result data query). {0}", BaseApplication.S3APIWorker.ErrorMessage);
                    return Result;
                }
                try
                {
                    // Only the first stock record is read; a missing items[0] gives a null token,
                    // which is treated as "not found" rather than as a parse error.
                    JSONToken = JObject.Parse(JSONData).SelectToken("data.warehouseStocks.items[0]");
                }
                catch (Exception ex)
                {
                    this.ErrorMessage = string.Format("Při parsování dat došlo k chybě. {0}", ex.Message);
                    return Result;
                }
                if(JSONToken!=null)
                {
                    string WarehouseGUID = BaseApplication.GetJTokenStringValue(JSONToken, "warehouse.guid");
                    string ArticleGUID = BaseApplication.GetJTokenStringValue(JSONToken, "article.guid");
                    // The GUIDs are set on the in-memory item first, so the order mutation uses
                    // them even though they are also written to the database below.
                    Item.GUIDSkladu = WarehouseGUID;
                    Item.GUIDKmKarty = ArticleGUID;
                    try
                    {
                        // The row is updated directly in the agenda's SQLite database by item ID
                        // with bound parameters, so it does not go through CurrentWorker.Save. A
                        // failing update stops the check with the exception message.
                        using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                        {
                            cmd.CommandText = "UPDATE KosikPolozky SET GUIDSkladu = @GUIDSkladu, GUIDKmKarty = @GUIDKmKarty WHERE ID = @ID";
                            cmd.Parameters.AddWithValue("@GUIDSkladu", Item.GUIDSkladu);
                            cmd.Parameters.AddWithValue("@GUIDKmKarty", Item.GUIDKmKarty);
                            cmd.Parameters.AddWithValue("@ID", Item.ID);
                            await cmd.ExecuteNonQueryAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        this.ErrorMessage = string.Format("Při ukládání položky košíku došlo k chybě. {0}", ex.Message);
                        return Result;
                    }                    
                }
                else
                {
                    // A missing stock record stops the whole send and names the item with its
                    // article and warehouse numbers; the user has to remove that item before
                    // sending again.
                    this.ErrorMessage = string.Format("V Money nebyla nalezena skladová zásoba {0} (č. kmenové karty {1}, č. skladu {2}). Chcete-li odeslat objednávku do Money, vyjměte tuto položku z košíku.",
                        Item.Popis, Item.CisloKmKarty, Item.CisloSkladu);
                    return Result;
                }
            }
            Result = true;
            return Result;
        }

        /// <summary>
        /// Zkontroluje PSC dané adresy. Pokud není platná, aktualizuje se dle Money - GUID adresy.
        /// </summary>
        /// <returns>true = v pořádku</returns>
        async Task<bool> CheckPSC()
        {
            bool Result = false;
            //adresy
            for (int i = 0; i <= 1; i++)
            {
                // Pass 0 handles the customer's postal code and number, and pass 1 handles the end
                // recipient's.
                int Cislo = 0;
                string PSC = string.Empty;
                if (i==0)
                {
                    PSC = this.CurrentWorker.CurrentShoppingCart.AdresaPSC;
                    Cislo = this.CurrentWorker.CurrentShoppingCart.AdresaCislo;
                }
                else
                {
                    PSC = this.CurrentWorker.CurrentShoppingCart.KonPrijPSC;
                    Cislo = this.CurrentWorker.CurrentShoppingCart.KonPrijCislo;
                }
                
                // A remote lookup happens only when the postal code is empty and a remote company
                // number is known. Otherwise the stored value is kept, even if it is just empty.
                if (string.IsNullOrEmpty(PSC) && Cislo != 0)
                {
                    // Both the business and delivery postal codes are requested, because which one
                    // applies depends on the pass.
                    string SQL = "{ companies(where: { id: { eq: #cislo# } }) { items { businessAddress { municipalityPostalCode { postalCode } } deliveryAddress { municipalityPostalCode { postalCode } }  } } }".Replace("#cislo#", Cislo.ToString());
                    JToken? JSONToken = null;
                    string JSONData = await BaseApplication.S3APIWorker.CallAPI(SQL, BaseApplication.LoginInfo.LastAgendaID);
                    if (string.IsNullOrEmpty(JSONData))
                    {
                        this.ErrorMessage = string.Format("Při načítání adresy došlo k chybě (Empty result data query). {0}", BaseApplication.S3APIWorker.ErrorMessage);
                        return Result;
                    }
                    try
                    {
                        // If the company is not found the token is null and the postal code stays
                        // empty without an error.
                        JSONToken = JObject.Parse(JSONData).SelectToken("data.companies.items[0]");
                    }
                    catch (Exception ex)
                    {
                        this.ErrorMessage = string.Format("Při parsování dat došlo k chybě. {0}", ex.Message);
                        return Result;
                    }
                    if (JSONToken != null)
                    {
                        // When the end recipient is the same company as the customer, its postal
                        // code is taken from the delivery address, and otherwise from the business
                        // address. Example: AdresaCislo 12, KonPrijCislo 12 and both codes empty
                        // make two lookups of company 12; AdresaPSC gets the business code and
                        // KonPrijPSC the delivery code.
                        if (i == 1 && this.CurrentWorker.CurrentShoppingCart.KonPrijCislo == this.CurrentWorker.CurrentShoppingCart.AdresaCislo)
                        {
                            PSC = BaseApplication.GetJTokenStringValue(JSONToken, "deliveryAddress.municipalityPostalCode.postalCode");
                        }  
                        else
                        {
                            PSC = BaseApplication.GetJTokenStringValue(JSONToken, "businessAddress.municipalityPostalCode.postalCode");
                        }                  
                        // The value is written back into the matching cart field, even when the
                        // reply held an empty code.
                        if(i==0)
                        {
                            this.CurrentWorker.CurrentShoppingCart.AdresaPSC = PSC;
                        } 
                        else
                        {
                            this.CurrentWorker.CurrentShoppingCart.KonPrijPSC = PSC;
                        }
                    }
                }
            }
            // The cart is saved on every call, even when neither postal code changed.
            if (!await this.CurrentWorker.Save())
            {
                this.ErrorMessage = this.CurrentWorker.ErrorMessage;
                return Result;
            }
            Result = true;
            return Result;
        }

        /// <summary>
        /// Odeslani (aktualizace) kontaktu do Money
        /// </summary>
        /// <param name="NewAdresa">true = vytvoreni nove kompletni adresy</param>
        /// <param name="SendKonPrij">true = aktualizace pouze sekce kon.prij</param>
        /// <param name="NewKonPrij">true = pridani konecneho prijemce</param>
        /// <returns></returns>
        async Task<bool> SendAdresaToMoney(bool NewAdresa, bool SendKonPrij, bool NewKonPrij)
        {
            bool Result = false;
            // Every branch builds the same createCompany mutation and differs only in which guid
            // and which fields go into the company node. NewAdresa wins over NewKonPrij, which
            // wins over SendKonPrij; with all three false the customer company is updated.
            MoneyS3.GraphQLXmlDocumentBuilder XmlBuilder = new MoneyS3.GraphQLXmlDocumentBuilder();
            XmlNode mutation = XmlBuilder.CreateXMLNode("mutation");
            XmlBuilder.XMLDoc.AppendChild(mutation);
            XmlNode newFunction = XmlBuilder.CreateXMLNodeAsFunction("createCompany");
            mutation.AppendChild(newFunction);
            XmlNode companyItem = XmlBuilder.CreateXMLNode("company");
            newFunction.AppendChild(companyItem);
            // New customer mode: the guid is the freshly generated AdresaGUID, the business and
            // billing address come from the customer fields, and the delivery address comes from
            // the end-recipient fields.
            if (NewAdresa)
            {
                XmlBuilder.CreateXMLNodeWithValue("guid", this.CurrentWorker.CurrentShoppingCart.AdresaGUID, companyItem);
                XmlNode businessAddress = XmlBuilder.CreateXMLNode("businessAddress");
                companyItem.AppendChild(businessAddress);
                XmlBuilder.CreateXMLNodeWithValue("name", this.CurrentWorker.CurrentShoppingCart.AdresaNazev, businessAddress);
                XmlBuilder.CreateXMLNodeWithValue("street", this.CurrentWorker.CurrentShoppingCart.AdresaUlice, businessAddress);
                XmlBuilder.CreateXMLNodeWithValue("municipality", this.CurrentWorker.CurrentShoppingCart.AdresaMisto, businessAddress);
                XmlNode municipalityPostalCode = XmlBuilder.CreateXMLNode("municipalityPostalCode");
                businessAddress.AppendChild(municipalityPostalCode);
                XmlBuilder.CreateXMLNodeWithValue("postalCode", this.CurrentWorker.CurrentShoppingCart.AdresaPSC, municipalityPostalCode);
                XmlBuilder.CreateXMLNodeWithValue("countryName", this.CurrentWorker.CurrentShoppingCart.AdresaStat, businessAddress);
                XmlNode deliveryAddress = XmlBuilder.CreateXMLNode("deliveryAddress");
                companyItem.AppendChild(deliveryAddress);
                XmlBuilder.CreateXMLNodeWithValue("name", this.CurrentWorker.CurrentShoppingCart.KonPrijNazev, deliveryAddress);
                XmlBuilder.CreateXMLNodeWithValue("street", this.CurrentWorker.CurrentShoppingCart.KonPrijUlice, deliveryAddress);
                XmlBuilder.CreateXMLNodeWithValue("municipality", this.CurrentWorker.CurrentShoppingCart.KonPrijMisto, deliveryAddress);
                municipalityPostalCode = XmlBuilder.CreateXMLNode("municipalityPostalCode");
                deliveryAddress.AppendChild(municipalityPostalCode);
                XmlBuilder.CreateXMLNodeWithValue("postalCode", this.CurrentWorker.CurrentShoppingCart.KonPrijPSC, municipalityPostalCode);
                XmlBuilder.CreateXMLNodeWithValue("countryName", this.CurrentWorker.CurrentShoppingCart.KonPrijStat, deliveryAddress);
                XmlNode billingAddress = XmlBuilder.CreateXMLNode("billingAddress");
                companyItem.AppendChild(billingAddress);
                XmlBuilder.CreateXMLNodeWithValue("name", this.CurrentWorker.CurrentShoppingCart.AdresaNazev, billingAddress);
                XmlBuilder.CreateXMLNodeWithValue("street", this.CurrentWorker.CurrentShoppingCart.AdresaUlice, billingAddress);
                XmlBuilder.CreateXMLNodeWithValue("municipality", this.CurrentWorker.CurrentShoppingCart.AdresaMisto, billingAddress);
                municipalityPostalCode = XmlBuilder.CreateXMLNode("municipalityPostalCode");
                billingAddress.AppendChild(municipalityPostalCode);
                XmlBuilder.CreateXMLNodeWithValue("postalCode", this.CurrentWorker.CurrentShoppingCart.AdresaPSC, municipalityPostalCode);
                XmlBuilder.CreateXMLNodeWithValue("countryName", this.CurrentWorker.CurrentShoppingCart.AdresaStat, billingAddress);
                // Email, phone and both identification numbers are set on the company itself, not
                // on any of its addresses.
                XmlBuilder.CreateXMLNodeWithValue("email", this.CurrentWorker.CurrentShoppingCart.AdresaEmail, companyItem);
                XmlBuilder.CreateXMLNodeWithValue("phoneNumber", this.CurrentWorker.CurrentShoppingCart.AdresaTelefon, companyItem);
                XmlBuilder.CreateXMLNodeWithValue("identificationNumber", this.CurrentWorker.CurrentShoppingCart.AdresaICO, companyItem);
                XmlBuilder.CreateXMLNodeWithValue("vatIdentificationNumber", this.CurrentWorker.CurrentShoppingCart.AdresaDIC, companyItem);                
            }
            else 
            if(NewKonPrij)
            {
                // New end-recipient mode: the guid is the freshly generated KonPrijGUID, and every
                // address and contact field comes from the end-recipient values.
                XmlBuilder.CreateXMLNodeWithValue("guid", this.CurrentWorker.CurrentShoppingCart.KonPrijGUID, companyItem);
                XmlNode businessAddress = XmlBuilder.CreateXMLNode("businessAddress");
                companyItem.AppendChild(businessAddress);
                XmlBuilder.CreateXMLNodeWithValue("name", this.CurrentWorker.CurrentShoppingCart.KonPrijNazev, businessAddress);
                XmlBuilder.CreateXMLNodeWithValue("street", this.CurrentWorker.CurrentShoppingCart.KonPrijUlice, businessAddress);
                XmlBuilder.CreateXMLNodeWithValue("municipality", this.CurrentWorker.CurrentShoppingCart.KonPrijMisto, businessAddress);
                XmlNode municipalityPostalCode = XmlBuilder.CreateXMLNode("municipalityPostalCode");
                businessAddress.AppendChild(municipalityPostalCode);
                XmlBuilder.CreateXMLNodeWithValue("postalCode", this.CurrentWorker.CurrentShoppingCart.KonPrijPSC, municipalityPostalCode);
                XmlBuilder.CreateXMLNodeWithValue("countryName", this.CurrentWorker.CurrentShoppingCart.KonPrijStat, businessAddress);
                XmlNode deliveryAddress = XmlBuilder.CreateXMLNode("deliveryAddress");
                companyItem.AppendChild(deliveryAddress);
                XmlBuilder.CreateXMLNodeWithValue("name", this.CurrentWorker.CurrentShoppingCart.KonPrijNazev, deliveryAddress);
                XmlBuilder.CreateXMLNodeWithValue("street", this.CurrentWorker.CurrentShoppingCart.KonPrijUlice, deliveryAddress);
                XmlBuilder.CreateXMLNodeWithValue("municipality", this.CurrentWorker.CurrentShoppingCart.KonPrijMisto, deliveryAddress);
                municipalityPostalCode = XmlBuilder.CreateXMLNode("municipalityPostalCode");
                deliveryAddress.AppendChild(municipalityPostalCode);
                XmlBuilder.CreateXMLNodeWithValue("postalCode", this.CurrentWorker.CurrentShoppingCart.KonPrijPSC, municipalityPostalCode);
                XmlBuilder.CreateXMLNodeWithValue("countryName", this.CurrentWorker.CurrentShoppingCart.KonPrijStat, deliveryAddress);
                XmlNode billingAddress = XmlBuilder.CreateXMLNode("billingAddress");
                companyItem.AppendChild(billingAddress);
                XmlBuilder.CreateXMLNodeWithValue("name", this.CurrentWorker.CurrentShoppingCart.KonPrijNazev, billingAddress);
                XmlBuilder.CreateXMLNodeWithValue("street", this.CurrentWorker.CurrentShoppingCart.KonPrijUlice, billingAddress);
                XmlBuilder.CreateXMLNodeWithValue("municipality", this.CurrentWorker.CurrentShoppingCart.KonPrijMisto, billingAddress);
                municipalityPostalCode = XmlBuilder.CreateXMLNode("municipalityPostalCode");
                billingAddress.AppendChild(municipalityPostalCode);
                XmlBuilder.CreateXMLNodeWithValue("postalCode", this.CurrentWorker.CurrentShoppingCart.KonPrijPSC, municipalityPostalCode);
                XmlBuilder.CreateXMLNodeWithValue("countryName", this.CurrentWorker.CurrentShoppingCart.KonPrijStat, billingAddress);
                XmlBuilder.CreateXMLNodeWithValue("email", this.CurrentWorker.CurrentShoppingCart.KonPrijEmail, companyItem);
                XmlBuilder.CreateXMLNodeWithValue("phoneNumber", this.CurrentWorker.CurrentShoppingCart.KonPrijTelefon, companyItem);                
                XmlBuilder.CreateXMLNodeWithValue("identificationNumber", this.CurrentWorker.CurrentShoppingCart.KonPrijICO, companyItem);
                XmlBuilder.CreateXMLNodeWithValue("vatIdentificationNumber", this.CurrentWorker.CurrentShoppingCart.KonPrijDIC, companyItem);
            }    
            else
            if(SendKonPrij)
            {
                // Separate end-recipient update: the company is identified by the KonPrijGUID
                // already held in the cart. Business and billing address and the identification
                // numbers come from the end-recipient fields; no delivery address, email or phone
                // is sent.
                XmlBuilder.CreateXMLNodeWithValue("guid", this.CurrentWorker.CurrentShoppingCart.KonPrijGUID, companyItem);
                XmlNode businessAddress = XmlBuilder.CreateXMLNode("businessAddress");
                companyItem.AppendChild(businessAddress);
                XmlBuilder.CreateXMLNodeWithValue("name", this.CurrentWorker.CurrentShoppingCart.KonPrijNazev, businessAddress);
                XmlBuilder.CreateXMLNodeWithValue("street", this.CurrentWorker.CurrentShoppingCart.KonPrijUlice, businessAddress);
                XmlBuilder.CreateXMLNodeWithValue("municipality", this.CurrentWorker.CurrentShoppingCart.KonPrijMisto, businessAddress);
                XmlNode municipalityPostalCode = XmlBuilder.CreateXMLNode("municipalityPostalCode");
                businessAddress.AppendChild(municipalityPostalCode);
                XmlBuilder.CreateXMLNodeWithValue("postalCode", this.CurrentWorker.CurrentShoppingCart.KonPrijPSC, municipalityPostalCode);
                XmlBuilder.CreateXMLNodeWithValue("countryName", this.CurrentWorker.CurrentShoppingCart.KonPrijStat, businessAddress);             
                XmlNode billingAddress = XmlBuilder.CreateXMLNode("billingAddress");
                companyItem.AppendChild(billingAddress);
                XmlBuilder.CreateXMLNodeWithValue("name", this.CurrentWorker.CurrentShoppingCart.KonPrijNazev, billingAddress);
                XmlBuilder.CreateXMLNodeWithValue("street", this.CurrentWorker.CurrentShoppingCart.KonPrijUlice, billingAddress);
                XmlBuilder.CreateXMLNodeWithValue("municipality", this.CurrentWorker.CurrentShoppingCart.KonPrijMisto, billingAddress);
                municipalityPostalCode = XmlBuilder.CreateXMLNode("municipalityPostalCode");
                billingAddress.AppendChild(municipalityPostalCode);
                XmlBuilder.CreateXMLNodeWithValue("postalCode", this.CurrentWorker.CurrentShoppingCart.KonPrijPSC, municipalityPostalCode);
                XmlBuilder.CreateXMLNodeWithValue("countryName", this.CurrentWorker.CurrentShoppingCart.KonPrijStat, billingAddress);                
                XmlBuilder.CreateXMLNodeWithValue("identificationNumber", this.CurrentWorker.CurrentShoppingCart.KonPrijICO, companyItem);
                XmlBuilder.CreateXMLNodeWithValue("vatIdentificationNumber", this.CurrentWorker.CurrentShoppingCart.KonPrijDIC, companyItem);
            }
            else
            {
                //pouze aktualizace
                XmlBuilder.CreateXMLNodeWithValue("guid", this.CurrentWorker.CurrentShoppingCart.AdresaGUID, companyItem);
                // Plain customer update: the company is identified by the AdresaGUID already held
                // in the cart, and the business and billing address come from the customer fields.
                XmlNode businessAddress = XmlBuilder.CreateXMLNode("businessAddress");
                companyItem.AppendChild(businessAddress);
                XmlBuilder.CreateXMLNodeWithValue("name", this.CurrentWorker.CurrentShoppingCart.AdresaNazev, businessAddress);
                XmlBuilder.CreateXMLNodeWithValue("street", this.CurrentWorker.CurrentShoppingCart.AdresaUlice, businessAddress);
                XmlBuilder.CreateXMLNodeWithValue("municipality", this.CurrentWorker.CurrentShoppingCart.AdresaMisto, businessAddress);
                XmlNode municipalityPostalCode = XmlBuilder.CreateXMLNode("municipalityPostalCode");
                businessAddress.AppendChild(municipalityPostalCode);
                XmlBuilder.CreateXMLNodeWithValue("postalCode", this.CurrentWorker.CurrentShoppingCart.AdresaPSC, municipalityPostalCode);
                XmlBuilder.CreateXMLNodeWithValue("countryName", this.CurrentWorker.CurrentShoppingCart.AdresaStat, businessAddress);
                // The delivery address is included only when the end recipient is this same
                // company (equal numbers) or no end-recipient company is chosen (zero). A
                // different end-recipient company is updated on its own through SendKonPrij mode.
                if (this.CurrentWorker.CurrentShoppingCart.KonPrijCislo== this.CurrentWorker.CurrentShoppingCart.AdresaCislo || this.CurrentWorker.CurrentShoppingCart.KonPrijCislo==0)
                {
                    //konecny prijemce je stejny ... aktualizovat i kon.prij nebo je to nova pobocka...
                    XmlNode deliveryAddress = XmlBuilder.CreateXMLNode("deliveryAddress");
                    companyItem.AppendChild(deliveryAddress);
                    XmlBuilder.CreateXMLNodeWithValue("name", this.CurrentWorker.CurrentShoppingCart.KonPrijNazev, deliveryAddress);
                    XmlBuilder.CreateXMLNodeWithValue("street", this.CurrentWorker.CurrentShoppingCart.KonPrijUlice, deliveryAddress);
                    XmlBuilder.CreateXMLNodeWithValue("municipality", this.CurrentWorker.CurrentShoppingCart.KonPrijMisto, deliveryAddress);
                    municipalityPostalCode = XmlBuilder.CreateXMLNode("municipalityPostalCode");
                    deliveryAddress.AppendChild(municipalityPostalCode);
                    XmlBuilder.CreateXMLNodeWithValue("postalCode", this.CurrentWorker.CurrentShoppingCart.KonPrijPSC, municipalityPostalCode);
                    XmlBuilder.CreateXMLNodeWithValue("countryName", this.CurrentWorker.CurrentShoppingCart.KonPrijStat, deliveryAddress);
                }
                XmlNode billingAddress = XmlBuilder.CreateXMLNode("billingAddress");
                companyItem.AppendChild(billingAddress);
                XmlBuilder.CreateXMLNodeWithValue("name", this.CurrentWorker.CurrentShoppingCart.AdresaNazev, billingAddress);
                XmlBuilder.CreateXMLNodeWithValue("street", this.CurrentWorker.CurrentShoppingCart.AdresaUlice, billingAddress);
                XmlBuilder.CreateXMLNodeWithValue("municipality", this.CurrentWorker.CurrentShoppingCart.AdresaMisto, billingAddress);
                municipalityPostalCode = XmlBuilder.CreateXMLNode("municipalityPostalCode");
                billingAddress.AppendChild(municipalityPostalCode);
                XmlBuilder.CreateXMLNodeWithValue("postalCode", this.CurrentWorker.CurrentShoppingCart.AdresaPSC, municipalityPostalCode);
                XmlBuilder.CreateXMLNodeWithValue("countryName", this.CurrentWorker.CurrentShoppingCart.AdresaStat, billingAddress);
                XmlBuilder.CreateXMLNodeWithValue("email", this.CurrentWorker.CurrentShoppingCart.AdresaEmail, companyItem);
                XmlBuilder.CreateXMLNodeWithValue("phoneNumber", this.CurrentWorker.CurrentShoppingCart.AdresaTelefon, companyItem);
                XmlBuilder.CreateXMLNodeWithValue("identificationNumber", this.CurrentWorker.CurrentShoppingCart.AdresaICO, companyItem);
                XmlBuilder.CreateXMLNodeWithValue("vatIdentificationNumber", this.CurrentWorker.CurrentShoppingCart.AdresaDIC, companyItem);
            }
            // Names the same MINIFRAME2 transfer definition as the order mutation, as a sibling of
            // the company node.
            XmlNode definitionXMLTransfer = XmlBuilder.CreateXMLNode("definitionXMLTransfer");
            newFunction.AppendChild(definitionXMLTransfer);
            XmlBuilder.CreateXMLNodeWithValue("shortCut", "MINIFRAME2", definitionXMLTransfer);
            // guid and isSuccess are requested back; only isSuccess is checked, and the returned
            // guid is not stored.
            XmlNode returnvalues = XmlBuilder.CreateXMLNodeAsEmptyName("ReturnValues");
            mutation.AppendChild(returnvalues);
            XmlNode itemI = XmlBuilder.CreateXMLNodeAsEmptyValue("guid");
            returnvalues.AppendChild(itemI);
            itemI = XmlBuilder.CreateXMLNodeAsEmptyValue("isSuccess");
            returnvalues.AppendChild(itemI);
            // The mutation text is converted and sent in one step, against the same agenda as the
            // other calls.
            string JSONData = await BaseApplication.S3APIWorker.CallAPI(XmlBuilder.Convert(), BaseApplication.LoginInfo.LastAgendaID);
            if (string.IsNullOrEmpty(JSONData))
            {
                this.ErrorMessage = string.Format("Při odesílání adresy došlo k chybě. {0}", BaseApplication.S3APIWorker.ErrorMessage);
                return Result;
            }
            JToken? JSONToken = null;
            try
            {
                // The result is read from data.createCompany, which matches the fixed mutation
                // name used above.
                JSONToken = JObject.Parse(JSONData).SelectToken("data.createCompany");
            }
            catch (Exception ex)
            {
                this.ErrorMessage = string.Format("Při parsování dat došlo k chybě. {0}", ex.Message);
                return Result;
            }
            if (JSONToken == null)
            {
                this.ErrorMessage = "Při odesílání adresy došlo k chybě, server nevrátil žádnou odpověď.";
                return Result;
            }
            // A false isSuccess fails the step with a generic message, and AddOrUpdateMoneyAdresy
            // passes that false straight up to SendToMoney.
            if(!BaseApplication.GetJTokenBooleanValue(JSONToken, "isSuccess"))
            {
                this.ErrorMessage="Při odesílání adresy došlo k chybě, zápis na straně Money se nezdařil.";
                return Result;
            }
            Result = true;
            return Result;
        }

        #endregion
    }
}
