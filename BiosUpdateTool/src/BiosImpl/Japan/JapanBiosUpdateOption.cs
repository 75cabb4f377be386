/*
 * Adds nothing to BiosUpdateOption; the constructor only forwards the specification.
 */
namespace BiosUpdateTool.BiosImpl.Japan
{
    public sealed class JapanBiosUpdateOption : BiosUpdateOption
    {
        public JapanBiosUpdateOption(MtmUpdateSpecification mtmUpdateSpec) :
            base(mtmUpdateSpec)
        {
        }
    }
}
