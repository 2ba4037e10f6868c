/*
 * Serializable record of a form name with independent pre and post flags; PrePostForms filters on
 * either flag.
 */
using System;

namespace ZenmeTec
{
    [Serializable]
    public class CustomForms
    {
        public string FormName { get; set; }
        public bool IsPreForm { get; set; }
        public bool IsPostForm { get; set; }
    }
}
