/*
 * Defines request bodies as objects that report a content type and a body string. JsonContent
 * serializes its own instance with Json.NET, and EmptyContent gives the form content type with a
 * null body.
 */
using Newtonsoft.Json;

namespace ZenmeTec.AnyCard.Client
{
    /// <summary>
    /// Base class for request body contents.
    /// </summary>
    public abstract class BodyContent
    {
        public abstract string GetContentType();
        public abstract string GetBody();
    }

    public class JsonContent : BodyContent
    {
        public override string GetContentType()
        {
            return "application/json";
        }

        public override string GetBody()
        {
            // Serializes the runtime object, so the public properties of a subclass become the
            // JSON fields.
            return JsonConvert.SerializeObject(this);
        }
    }

    public abstract class FormContent : BodyContent
    {
        public override string GetContentType()
        {
            return "x-www-form-urlencoded";
        }
    }

    public class EmptyContent : FormContent
    {
        public override string GetBody()
        {
            return null;
        }

    }

}
