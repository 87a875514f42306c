using System.Linq;
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes
{
    /// <summary>
    /// Every question in the program's catalog list must be answered, must not give the answer that
    /// the question rejects, and must carry a comment where one is required.
    /// </summary>
    public class UnderwritingQuestionsComplete : PortalValidationRule<Quote>
    {
        public UnderwritingQuestionsComplete(IValidator<Quote> parent) : base(parent) { }

        public override string Key => "E46C92C4-ED49-48AA-96F3-D177020C27C7";

        public override string RuleName => "Underwriting Questions Complete";

        public override bool ExecuteValidation(Quote subject, object[] additionalParameters)
        {
            // Get the underwriting question list from catalog service
            var questionList = ((AbstractPortalValidator<Quote>)Validator).catalogService.GetUnderwritingQuestionList(subject.ProgramId, subject.ProgramVersionId);

            // If there are no questions configured, validation passes
            if (questionList.IsNullOrEmpty())
            {
                // Programs with no configured questions need no answers.
                return true;
            }

            // If quote has no underwriting questions at all
            if (subject.UnderwritingQuestions.IsNullOrEmpty())
            {
                // With no answers at all the rule stops here, so the per-question messages below
                // never appear.
                return Fail("No underwriting questions have been answered.",
                    QuoteScope.Quote,
                    subject.RequestId ?? string.Empty,
                    RuleName);
            }

            // Check each required question from the catalog
            foreach (var question in questionList)
            {
                // Find matching underwriting question in quote
                var answeredQuestion = subject.UnderwritingQuestions.FirstOrDefault(X => X.QuestionListId == question.UnderwritingQuestionListId);

                // If question not answered or answer is null
                if (answeredQuestion == null || answeredQuestion.Answer == null)
                {
                    // This generic message repeats once for each unanswered question.
                    Fail($"One or more underwriting questions have not been answered.",
                        QuoteScope.Quote,
                        string.Empty,
                        RuleName);
                    // An unanswered question skips the answer and comment checks.
                    continue;
                }

                // Check if question requires validation and if answer is valid
                if (question.RequiresValidation && answeredQuestion.Answer == question.ValidatesOn)
                {
                    Fail($"Question {question.QuestionNumber} does not have a valid answer for this program.",
                        QuoteScope.Quote,
                        answeredQuestion.Uuid ?? string.Empty,
                        RuleName);
                    // A rejected answer is not also checked for comments.
                    continue;
                }

                // Check if comments are required when answer is provided
                if (question.RequiresComment && string.IsNullOrWhiteSpace(answeredQuestion.Comments))
                {
                    Fail($"Question {question.QuestionNumber} requires comments or explanation accompany your answer. Please provide.",
                        QuoteScope.Quote,
                        answeredQuestion.Uuid ?? string.Empty,
                        RuleName);
                }
            }

            return IsValid;
        }
    }
}
