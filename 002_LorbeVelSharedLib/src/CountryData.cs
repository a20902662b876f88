/*
 * Plain settable holder of three country strings, with no checks on them.
 */
namespace LorbeVelSharedLib
{
    public class CountryData
    {
        public string Iso2 { get; set; }
        public string Name { get; set; }
        public string Info { get; set; }
    }
}
