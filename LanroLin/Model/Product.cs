/*
 * Describes a product record whose values are mostly strings, with a nested list of ProductDetails
 * and raw image bytes. Newtonsoft.Json serializes the public properties, but the computed
 * ImmageSource is excluded and rebuilt from Image on every read. Most string fields start as "" so
 * unset values read as empty rather than null; Charge_Value starts as "0".
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Forms;

namespace LanroLin.Model
{
    public class Product
    {
        string scientificName;
        byte[] image;
        [JsonIgnore]
        ImageSource imageSource;
        bool typeValidity;
        string total;
        public Product() { }
        /// <summary>
        /// Sets only Msg; every other property keeps its field initializer.
        /// </summary>
        public Product(string msg)
        {
            Msg = msg;  
        }
        public bool IsBusy { get; set; }
        string name = "";
        public string Name {
            get { return name; }
            set { name = value; }
        }
        string chosenQuantity = "";
        
        string item_No = "";
        public string Item_No {
            get { return item_No; }
            set { item_No = value; }
        }
        string itemDetails_No = "";
        public string ItemDetails_No {
            get { return itemDetails_No; }
            set { itemDetails_No = value; }
        }
        string expDate = "";
        
        public string ExpDate {
            get { return expDate; }
            set { expDate = value; }
        }
        public bool TypeValidity {
            get { return typeValidity; }
            set { typeValidity = value; }
        }
        string overallUnits = "";
        
        public string OverallUnits {
            get { return overallUnits; }
            set { overallUnits = value; }
        }
        string overallPrices = "";
        
        public string OverallPrices {
            get { return overallPrices; }
            set { overallPrices = value; }
        }
        /// <summary>
        /// Starts as an empty list so rows can be added without a null check, though the setter can
        /// still assign null.
        /// </summary>
        List<ProductDetails> details = new List<ProductDetails>();
        
        public List<ProductDetails> Details {
            get { return details; }
            set { details = value; }
        }
        string quantitySold = "";
        
        public string QuantitySold {
            get { return quantitySold; }
            set { quantitySold = value; }
        }
        public string SellingPrice { get; set; }

        string barcode = "";
        public string Barcode {
            get { return barcode; }
            set { barcode = value; }
        }
        /// <summary>
        /// Defaults to "0", unlike most strings here, and is stored apart from chargeValue behind
        /// ChargeValue, which starts as "".
        /// </summary>
        string charge_Value = "0";
        public string Charge_Value {
            get { return charge_Value; }
            set { charge_Value = value; }
        }
        /// <summary>
        /// The internal setter lets only code in the same assembly assign it; it reads null until
        /// set.
        /// </summary>
        public string Charge_Value2 { get; internal set; }
        string item_Cost = "";
        public string Item_Cost {
            get { return item_Cost; }
            set { item_Cost = value; }
        }
        string charge_Status = "";
        public string Charge_Status {
            get { return charge_Status; }
            set { charge_Status = value; }
        }
        string quantity_Recieved = "";
        public string Quantity_Recieved {
            get { return quantity_Recieved; }
            set { quantity_Recieved = value; }
        }
        string desciription_Constraint = "";
        public string Desciription_Constraint {
            get { return desciription_Constraint; }
            set { desciription_Constraint = value; }
        }
        string availableQuantity = "";
        public string AvailableQuantity {
            get { return availableQuantity; }
            set { availableQuantity = value; }
        }
        string chosenContainer = "";
        public string ChosenContainer {
            get { return chosenContainer; }
            set { chosenContainer = value; }
        }

        /// <summary>
        /// The getter returns the stored value through GetTotal unchanged; total has no
        /// initializer, so Total is null until assigned.
        /// </summary>
        public string Total {
            get { return GetTotal(); }
            set { total = value; }
        }
        private string GetTotal()
        {
            return total;
        }

        string containerIndex;
        public string ContainerIndex {
            get { return containerIndex; }
            set { containerIndex = value; }
        }

        string availableQuantityBuilder = "";
        public string AvailableQuantityBuilder {
            get { return availableQuantityBuilder; }
            set { availableQuantityBuilder = value; }
        }

        string overallPeoplePrices = "";

        public string OverallPeoplePrices {
            get { return overallPeoplePrices; }
            set { overallPeoplePrices = value; }
        }
        public string OutQuantity { get; set; }

        public string ReturnedQuantity { get; set; }
        public string Msg { get; set; }
        string chargeValue = "";
        /// <summary>
        /// Json.NET writes a byte array as a base64 string, so the picture travels inside the
        /// product JSON.
        /// </summary>
        public byte[] Image { get => image; set => image = value; }
        /// <summary>
        /// A value given to the setter is replaced the next time the getter runs.
        /// </summary>
        [JsonIgnore]
        public ImageSource ImmageSource { get => GetImageSource(); set => imageSource = value; }
        public string ChosenQuantity { get => chosenQuantity; set => chosenQuantity = value; }
        public string ScientificName { get => scientificName; set => scientificName = value; }
        public string FormPackaging { get => formPackaging; set => formPackaging = value; }
        public string ChargeValue { get => chargeValue; set => chargeValue = value; }

        string formPackaging;
        /// <summary>
        /// Builds a new ImageSource on each call: with no bytes it falls back to the file
        /// heartbeat.png, otherwise it wraps Image in a stream. The factory lambda creates a fresh
        /// MemoryStream every time it is invoked, so the image can be loaded more than once without
        /// reusing a consumed stream.
        /// </summary>
        private ImageSource GetImageSource()
        {
            if(Image == null)
            {
                imageSource = ImageSource.FromFile("heartbeat.png");
            }
            else
            {
                imageSource = ImageSource.FromStream(() => new System.IO.MemoryStream(Image));
            }
            return imageSource;
        }
    }
}
