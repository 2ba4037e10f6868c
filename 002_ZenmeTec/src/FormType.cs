/*
 * Chooses which flag PrePostForms filters on and which limit setting it reads.
 */
namespace ZenmeTec
{
    public enum FormType
    {
       
        PreForm,PostForm
    };
}
