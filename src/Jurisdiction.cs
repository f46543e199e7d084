/*
 * Jurisdictions used to choose the agency profile for spawns.
 */
namespace _briralor_Transport_Callouts
{
    internal enum Jurisdiction
    {
        BlaineCounty = 0,
        LosSantos = 1,
    }
}
