using CysaRio.AgencyPortal.Logic.Rules.Transformation;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Services;

namespace CysaRio.AgencyPortal.Logic.Transformers.Interfaces
{
    /*If any transformations use generics then they don't need to be implemented in all of the child Tranformers.
     To implement them on all  child implementations just add the transformer to the collection in the child class
     */
    public class AbstractRateTransformer : AbstractTransformer<Quote>
    {
        /// <summary>
        /// Program and version the quote had before transformation, captured in LoadSubject so
        /// rules can read them.
        /// </summary>
        public int SourceProgramId { get; set; }
        public int SourceProgramVersionId { get; set; }
        public CatalogService CatalogService { get; set; }


        public AbstractRateTransformer(CatalogService catalogService)
        {
            this.CatalogService = catalogService;
            // Added in the base constructor, so every derived transformer gets this rule ahead of
            // any it adds itself.
            Rules.Add(new AccidentsWithoutConvictions(this));
        }

        protected override void LoadSubject(Quote original)
        {
            // Set before base.LoadSubject so the values are ready if loading the subject runs
            // anything that reads them.
            this.SourceProgramId = original.ProgramId;
            this.SourceProgramVersionId = original.ProgramVersionId;
            base.LoadSubject(original); 
        }
    }
}
