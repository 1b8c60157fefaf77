/*
 * License states, implicitly numbered from Licensed=0 to Revoked=4.
 */
using System.Security.Cryptography;
using System.Windows.Forms;

namespace VBETools
{
    public enum LicenseState
    {
        Licensed,
        InTrial,
        TrialExpired,
        Refunded,
        Revoked,
    }
}
