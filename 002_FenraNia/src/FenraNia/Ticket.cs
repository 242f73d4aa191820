/*
 * Holds a single shared constant: a default subject length of 100.
 */
namespace FenraNia
{
    public static class Ticket
    {
        public const int intDefaultSubjectLength = 100;
    }
}
