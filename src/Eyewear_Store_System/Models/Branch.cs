namespace Eyewear_Store_System.Models
{
    public class Branch
    {
        public int Id { get; set; }
        public string BranchName { get; set; }
    }
}
