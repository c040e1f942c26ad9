/*
 * Carries one invoice line as plain strings; WebServices.SendInvoice sends a list of these as one
 * JSON array.
 */
namespace LanroLin.Model
{
    public class Invoice
    {
        public Invoice()
        {
        }

        //model of invoice

        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
        public string Time { get; set; }
        public string Item_No { get; set; }
        public string ItemDetails_No { get; set; }
        public string ChargeValue { get; set; }
        public string QuantitySold { get; set; }
    }
}
