namespace Eyewear_Store_System.Models
{
    public class Item
    {
        public int Id { get; set; }
        public string ModelNumber { get; set; }
        public string BrandName { get; set; }
        public string Color { get; set; }
        public double Price { get; set; }
        public string ItemImage { get; set; }
        public virtual Category ItemType { get; set; }
    }
}
