/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace PromotionService
{
    public class Class1
    {
        public Class1()
        {
        }
    }
}
