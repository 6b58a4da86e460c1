namespace Eyewear_Store_System.Models
{
    public class EyePrescription
    {
        public EyePrescription() { }

        public EyePrescription(double sphere, double cylinder, double axis, double addition, bool isRightEye)
        {
            Sphere = sphere;
            Cylinder = cylinder;
            Axis = axis;
            Addition = addition;
            IsRightEye = isRightEye;
        }

        public int Id { get; set; }
        public int InvoiceId { get; set; }
        public double Sphere { get; set; }
        public double Cylinder { get; set; }
        public double Axis { get; set; }
        public double Addition { get; set; }
        public bool IsRightEye { get; set; }
    }
}
