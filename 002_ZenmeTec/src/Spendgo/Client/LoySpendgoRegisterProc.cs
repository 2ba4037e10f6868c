/*
 * Registers a member by phone number. It finds or creates the account, then maps the returned
 * status with the linked flag forced to true, so starter and activated accounts never become
 * External. Pending email verification becomes a localized error. A non-empty id becomes a single
 * profile keyed by the request's phone number.
 */
using Newtonsoft.Json;

namespace ZenmeTec.Spendgo.Client
{
    internal class LoySpendgoRegisterProc : LoySpendgoProc
    {
        public override void Process( IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues )
        {
            InitResponse( req, resp );

            var findMemberSpendgo = new LoySpendgoFindOrCreateMemberByPhone( req );
            var resultSpendgo  = findMemberSpendgo.Send( req );
            var member = resultSpendgo.Item1                ;
            var err     = resultSpendgo.Item2               ;

            if( err != null )
            {
                SetResponseFromError( req, resp, err );
                return;
            }

            // With linked fixed at true, "registered" maps to Activated and "starter" to Starter.
            ProfileList.ProfileStatusT status =
                SpendgoExtensions.ProfileStatusFromSpendgoStatus( member.Status, true );

            if( status == ProfileList.ProfileStatusT.PendingActivation )
            {
                SetResponseFromError(
                    req,
                    resp,
                    new Error( req.Language == (int)LanvaliaEftCardLanguage.French ?
                        "Membre en attente de vérification de courriel" :
                        "Member awaiting email verification" ) );
                return;
            }

            // An empty id leaves Result at 0 from InitResponse; a status of "notfound" maps to
            // Undefined and is not treated as an error here.
            if( !string.IsNullOrEmpty( member.Id ) )
            {
                resp.Result = 1;
                // This echoes req.Phone as captured by the constructor, not any value returned by
                // the service.
                resp.NoCard = findMemberSpendgo.PhoneNumber;
                resp.ProfilesList = JsonConvert.SerializeObject( new ProfileList
                {
                    NbProfiles = 1,
                    Profiles   = new ProfileList.Profile[] { new ProfileList.Profile()
                    {
                        NoCard = findMemberSpendgo.PhoneNumber,
                        Status   = status
                    } }
                } );
            }
        }
    }
}
