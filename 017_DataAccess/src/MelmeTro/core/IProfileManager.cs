/*
 * Reads profile data: string-pair info, the profile list, signature info and profile content, the
 * last two with a verify flag, then Close.
 */
using System;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
    public interface IProfileManager
    {
        JavaHashtable<String, String> GetProfileInfo();

        JavaArrayList<String> ListProfiles();

        String GetSignatureInfo(bool verify);

        String ReadProfileContent(String profile, bool verify);

        void Close();
    }
}
