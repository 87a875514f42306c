// Stand-in for the maker's CysaRio.Helpers library: validators and the rules they run.
namespace CysaRio.Helpers.PortalLogic.Rules
{
    public interface IValidator<T> where T : class
    {
    }

    /// <summary>
    /// Runs its rules over a subject; valid when every rule passes.
    /// </summary>
    public abstract class AbstractValidator<T> : IValidator<T> where T : class
    {
        protected List<AbstractValidationRule<T>> rules = new List<AbstractValidationRule<T>>();

        public IEnumerable<AbstractValidationRule<T>> Rules => rules;

        public bool IsValid { get; protected set; } = true;

        public bool StopOnFirstError { get; protected set; }

        public virtual bool Validate(T subject, params object[] additionalParameters)
        {
            IsValid = true;
            foreach (var rule in rules)
            {
                rule.Reset();
                if (!rule.Validate(subject, additionalParameters))
                {
                    IsValid = false;
                    if (StopOnFirstError) break;
                }
            }
            return IsValid;
        }
    }

    public abstract class AbstractValidationRule<T> where T : class
    {
        private readonly List<string> messages = new List<string>();

        protected AbstractValidationRule(IValidator<T> validator)
        {
            Validator = validator;
        }

        public IValidator<T> Validator { get; }

        public abstract string Key { get; }

        public abstract string RuleName { get; }

        public bool IsValid { get; private set; } = true;

        public IReadOnlyList<string> Messages => messages;

        public abstract bool ExecuteValidation(T subject, object[] additionalParameters);

        /// <summary>
        /// Marks the rule failed with the message; always returns false.
        /// </summary>
        public bool Fail(string message)
        {
            IsValid = false;
            messages.Add(message);
            return false;
        }

        public virtual void Reset()
        {
            IsValid = true;
            messages.Clear();
        }

        public bool Validate(T subject, object[] additionalParameters)
        {
            return ExecuteValidation(subject, additionalParameters);
        }
    }
}
