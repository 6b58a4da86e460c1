using System;
using System.Collections.Generic;

namespace Eyewear_Store_System.Models
{
    public class Invoice
    {
        public int Id { get; set; }
        public string ClientName { get; set; }
        public string ClientPhoneNumber { get; set; }
        public int BranchId { get; set; }
        public virtual Branch Branch { get; set; }
        public int InsuranceId { get; set; }
        public virtual Insurance Insurance { get; set; }
        public double Discount { get; set; }
        public double Total { get; set; }
        public DateTime Date { get; set; }
        public virtual ICollection<EyePrescription> Eyes { get; set; }
        public virtual ICollection<InvoiceItem> InvoiceItems { get; set; }
    }
}
