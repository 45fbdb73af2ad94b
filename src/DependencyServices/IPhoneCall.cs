/*
 * Declares a call for dialling a given phone number.
 */
namespace rentaLix.DependencyServices
{
    public interface IPhoneCall
    {
        void MakeQuickCall(string PhoneNumber);
    }
}
