// Stand-in for the maker's CysaRio.Helpers library: transformers and the rules they apply in order.
namespace CysaRio.Helpers.PortalLogic.Rules
{
    public interface ITransformer<T>
    {
    }

    public abstract class AbstractTransformer<T> : ITransformer<T>
    {
        protected List<AbstractTransformationRule<T>> Rules { get; } = new List<AbstractTransformationRule<T>>();

        protected T Subject { get; set; }

        protected virtual void LoadSubject(T original)
        {
            Subject = original;
        }

        /// <summary>
        /// Loads the subject, then passes it through each rule in order and returns the result.
        /// </summary>
        public T Transform(T original)
        {
            LoadSubject(original);
            foreach (var rule in Rules)
            {
                Subject = rule.Transform(Subject);
            }
            return Subject;
        }
    }

    public abstract class AbstractTransformationRule<T>
    {
        protected AbstractTransformationRule(ITransformer<T> parent)
        {
            Transformer = parent;
        }

        public ITransformer<T> Transformer { get; }

        public abstract T Transform(T source, params object[] additionalParameters);
    }
}
