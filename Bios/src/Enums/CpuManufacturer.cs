/*
 * Lists the CPU vendors that a brand profile can assign to a machine.
 */
namespace Bios.Enums
{
    public enum CpuManufacturer : byte
    {
        Intel,

        AMD,

        Qualcomm,
    }
}
