/*
 * Holds one Error string, the same field Member also has.
 */
namespace ZenmeTec.WinWin.Utils.Json
{
    public class Errors
    {
        public string Error { get; set; }
    }     
}
