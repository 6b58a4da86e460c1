namespace Eyewear_Store_System.Models
{
    public class Insurance
    {
        public int Id { get; set; }
        public string Description { get; set; }
    }
}
