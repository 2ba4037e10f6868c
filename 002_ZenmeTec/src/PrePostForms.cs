/*
 * Turns a list of custom form records into XML file names for either the pre stage or the post
 * stage, chosen by the form type given to the constructor. GetPrePostForms filters the records by
 * IsPreForm or IsPostForm and appends one name per match to a list the instance keeps, so repeated
 * calls add to the same list. MaxAllowedForms reads a per-type limit from appSettings every time
 * it is read, and nothing in this class applies that limit to the list.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZenmeTec
{
    public class PrePostForms
    {
        /// <summary>
        /// Never cleared: GetPrePostForms appends to it and returns this same list instance, so a
        /// second call with the same input lists each name twice.
        /// </summary>
        private List<string> prepostForms = new List<string>();
        public FormType formType;
        private string originalCmd;
        /// <summary>
        /// Holds the last parsed limit. When the matching appSettings key is missing, the getter
        /// returns whatever this field last held, which is 0 on a new instance.
        /// </summary>
        private int maxAllowedForms;
        public int MaxAllowedForms { 
            get {

                switch (formType)
                {
                    case FormType.PreForm:
                        if (System.Configuration.ConfigurationManager.AppSettings["MaxAllowedPreForms"] != null)
                        {
                            // TryParse writes 0 into the field when the setting is not a whole
                            // number, so "abc" gives 0 while "5" gives 5.
                            int.TryParse(System.Configuration.ConfigurationManager.AppSettings["MaxAllowedPreForms"].ToString(), out maxAllowedForms);
                        }
                        return maxAllowedForms;
                    case FormType.PostForm:
                        if (System.Configuration.ConfigurationManager.AppSettings["MaxAllowedPostForms"] != null)
                        {
                            int.TryParse(System.Configuration.ConfigurationManager.AppSettings["MaxAllowedPostForms"].ToString(), out maxAllowedForms);
                        }
                        return maxAllowedForms;
                    default:
                        // Reached only for a formType outside the two enum members.
                        return 0;
                }
            } 
        }

        public FormType CurrentFormType
        {
            get {
                return formType;
            }
        }
        public string OriginalCommand
        {
            get
            {
                return originalCmd;
            }
        }
        public PrePostForms(string sipCommand, FormType formType)
        {
            originalCmd = sipCommand;
            this.formType = formType;
        }
        
        /// <summary>
        /// A null customForms makes Where throw ArgumentNullException, and a null element throws
        /// inside the filter lambda.
        /// </summary>
        public List<string> GetPrePostForms(List<CustomForms> customForms)
        {

            List<CustomForms> prepostFormList= new List<CustomForms>();
            // Any formType other than PreForm, including an out-of-range value, takes the
            // IsPostForm branch.
            if (formType == FormType.PreForm)
            {
                prepostFormList = customForms.Where(x => x.IsPreForm).ToList();
            }
            else
            {
                prepostFormList = customForms.Where(x => x.IsPostForm).ToList();
            }
            foreach (var xmlList in prepostFormList)
            {

                // Names keep the order of the input list. A FormName of "Intro" gives
                // "CustomForm_Intro.xml", and a null FormName concatenates as empty, giving
                // "CustomForm_.xml".
                prepostForms.Add("CustomForm_" + xmlList.FormName + ".xml");
            }
            return prepostForms;

        }

    }
}
