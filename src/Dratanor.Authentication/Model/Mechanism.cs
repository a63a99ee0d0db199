/*
 * An answerable mechanism; the first whose PromptSelectMech equals "Password" supplies
 * MechanismId.
 */
namespace Dratanor.Authentication.Model
{
    public class Mechanism
    {
        public string AnswerType { get; set; }
        public string Name { get; set; }
        public string PromptMechChosen { get; set; }
        public string PromptSelectMech { get; set; }
        public string MechanismId { get; set; }
    }
}
