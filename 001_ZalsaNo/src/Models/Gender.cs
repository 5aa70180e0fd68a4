/*
 * Lists three gender values, taken by Api.SetGender.
 */
namespace FlurryWP8SDK.Models
{
    public enum Gender
    {
        Male,
        Female,
        Unknown
    }
}
