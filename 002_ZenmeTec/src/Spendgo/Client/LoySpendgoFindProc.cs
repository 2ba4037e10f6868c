/*
 * Handles a member search. It looks up the member, maps the returned status and linked flag to a
 * profile status, and branches on the result. Pending email verification becomes an error with a
 * French or English message. Not found is reported as success with zero profiles and an empty card
 * number. Any other status with a non-empty id becomes a single profile keyed by the phone number
 * used for the lookup.
 */
using System;
using Newtonsoft.Json;

namespace ZenmeTec.Spendgo.Client
{
    internal class LoySpendgoFindProc : LoySpendgoProc
    {
        public override void Process( IVelbeTecRequest req, IVelbeTecResponse resp, IVelbeTecRequest pipeValues )
        {
            InitResponse( req, resp );

            var findMemberSpendgo = new LoySpendgoFindMember( req );
            var resultSpendgo  = findMemberSpendgo.Send( req );
            var member =  resultSpendgo.Item1     ;
            var err     = resultSpendgo.Item2     ;

            if( err != null )
            {
                SetResponseFromError( req, resp, err );
                return;
            }

            // For example, "Starter" with LinkedToAccount false maps to External, which falls
            // through to the single-profile branch.
            ProfileList.ProfileStatusT status =
                SpendgoExtensions.ProfileStatusFromSpendgoStatus( member.Status, member.LinkedToAccount );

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

            // A profile that was not found is reported as a successful search
            // with no profiles and an empty card number.
            if( status == ProfileList.ProfileStatusT.Undefined )
            {
                resp.Result = 1;
                resp.NoCard = "";
                resp.ProfilesList = JsonConvert.SerializeObject( new ProfileList
                {
                    NbProfiles = 0,
                    Profiles   = Array.Empty<ProfileList.Profile>()
                } );
                return;
            }

            // If the id is empty and the status is neither pending nor undefined, no branch sets
            // Result, so it stays 0 from InitResponse with an empty message.
            if( !string.IsNullOrEmpty( member.Id ) )
            {
                resp.Result = 1;
                // PhoneNumber is null when the lookup was made by email (SearchType 3), so NoCard
                // is then null as well.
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
