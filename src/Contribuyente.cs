/*
 * One taxpayer row; RutNom joins Rut and Nombre with a space, so "A" and "B" give "A B".
 */
namespace HRExtractorBases
{
    class Contribuyente
    {
        public string Rut { get; set; }
        public string Nombre { get; set; }
        public string RutNom => Rut + " " + Nombre;
    }
}
