/*
 * Holds one pricing row as strings: price, people price, unit type, quantity and old quantity.
 */
namespace LanroLin.Model
{
   /// <summary>
   /// Product.Details holds a list of these; every field starts null and no value is parsed or
   /// validated.
   /// </summary>
   public class ProductDetails
    {
        string price;
        public string Price {
            get { return price; }
            set { price = value; }
        }
        string peoplePrice;
        public string UnitType {
            get { return unitType; }
            set { unitType = value; }
        }
        string unitType;
        string old_Quantity;
        public string Old_Quantity {
            get { return old_Quantity; }
            set { old_Quantity = value; }
        }
        string quantity;
        public string Quantity {
            get { return quantity; }
            set { quantity = value; }
        }

        public string PeoplePrice {
            get { return peoplePrice; }
            set { peoplePrice = value; }
        }
    }
}
