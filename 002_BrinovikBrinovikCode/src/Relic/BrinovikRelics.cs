/*
 * Abstract relic base tied to BrinovikRelicPool, with generation during runs enabled by its
 * constructor.
 */
using BaseLib.Abstracts;
using BaseLib.Utils;
using Brinovik.BrinovikCode.Charaters;

namespace Brinovik.BrinovikCode.Relic
{
    [Pool(typeof(BrinovikRelicPool))]
    public abstract class BrinovikRelics : CustomRelicModel
    {
        protected BrinovikRelics() : base(canBeGeneratedInRun: true) { }
    }
}
