/*
 * Maps the numeric codes of antivirus results (engine, threat type, threat subtype, recommended
 * action, performed action and service type) to display text, each through a plain switch. The
 * engine lookup returns "Unknown" for any code without a case. Every other lookup returns an empty
 * string for its zero "no ..." member, for members without a case and for cast values outside the
 * enum.
 */
using System;

namespace TIPortal
{
    #region AVUtil

    public class AVUtil
    {
        /// <summary>
        /// Only stPanda, stKaspersky, stDrWeb, stNetPolice and stPhishingBlocker get a label in
        /// AVEngineTypeAsString; every stUnknown member shares the "Unknown" text.
        /// </summary>
        public enum TAVEngineType
        {
            stUnknown = 0,
            stUnknown1 = 1,
            stUnknown2 = 2,
            stPanda = 3,
            stUnknown4 = 4,
            stUnknown5 = 5,
            stKaspersky = 6,
            stUnknown7 = 7,
            stUnknown8 = 8,
            stUnknown9 = 9,
            stUnknown10 = 10,
            stDrWeb = 11,
            stNetPolice = 12,
            stPhishingBlocker = 13
        }

        public static string AVEngineTypeAsString(TAVEngineType Par)
        {
            string str = "";
            switch (Par)
            {
                case TAVEngineType.stPanda:
                    str = "Panda";
                    break;
                case TAVEngineType.stKaspersky:
                    str = "Kaspersky";
                    break;
                case TAVEngineType.stDrWeb:
                    str = "DrWeb";
                    break;
                case TAVEngineType.stNetPolice:
                    str = "NetPolice";
                    break;
                case TAVEngineType.stPhishingBlocker:
                    str = "Phishing Blocker";
                    break;
                // The default catches both the stUnknown members and numbers cast to the enum that
                // it does not declare, for example (TAVEngineType)42 gives "Unknown".
                default:
                    str = "Unknown";
                    break;
            }
            return str;
        }

        /// <summary>
        /// vtMalformed is 255, so the codes from 15 to 254 have no member, and a cast value in that
        /// range reaches VirTypeAsString's switch without a match.
        /// </summary>
        public enum TAVVirType
        {
            vtNoType = 0,
            vtVirus = 1,
            vtVulnerability = 2,
            vtHeuristic = 3,
            vtJoke = 4,
            vtDialer = 5,
            vtHackTool = 6,
            vtSpyWare = 7,
            vtSecRisk = 8,
            vtCmpBoom = 9,
            vtSize = 10,
            vtEXEPacker = 11,
            vtOther = 12,
            vtPornWare = 13,
            vtPhishing = 14,
            vtMalformed = 255
        }

        /// <summary>
        /// vtNoType, vtOther and undeclared codes return "" and not "Unknown", so a caller cannot
        /// tell them apart from each other by the text alone; for example (TAVVirType)12 gives "".
        /// </summary>
        public static string VirTypeAsString(TAVVirType Par)
        {
            string str = "";
            switch (Par)
            {
                case TAVVirType.vtVirus:
                    str = "Virus";
                    break;
                case TAVVirType.vtVulnerability:
                    str = "Vulnerability";
                    break;
                case TAVVirType.vtHeuristic:
                    str = "Virus/Heuristic";
                    break;
                case TAVVirType.vtJoke:
                    str = "Joke";
                    break;
                case TAVVirType.vtDialer:
                    str = "Dialer";
                    break;
                case TAVVirType.vtHackTool:
                    str = "Hack Tool";
                    break;
                case TAVVirType.vtSpyWare:
                    str = "SpyWare";
                    break;
                case TAVVirType.vtSecRisk:
                    str = "Security Risk";
                    break;
                case TAVVirType.vtCmpBoom:
                    str = "CmpBoom";
                    break;
                case TAVVirType.vtSize:
                    str = "MaxSize";
                    break;
                case TAVVirType.vtEXEPacker:
                    str = "EXE Packer of Death";
                    break;
                case TAVVirType.vtPornWare:
                    str = "Pornware";
                    break;
                case TAVVirType.vtPhishing:
                    str = "Phishing";
                    break;
                case TAVVirType.vtMalformed:
                    str = "Malformed";
                    break;
            }
            return str;
        }

        /// <summary>
        /// stNoSubType has no case in VirSubTypeAsString and displays as an empty string.
        /// </summary>
        public enum TAVVirSubType
        {
            stNoSubType = 0,
            stVirus = 1,
            stWorm = 2,
            stTrojan = 3,
            stTrojanKeyLogger = 4,
            stTrojanPswStealer = 5,
            stOther = 6
        }

        /// <summary>
        /// The subtype labels are separate from the type labels, so a finding can show "Virus"
        /// twice when both its type and its subtype are virus.
        /// </summary>
        public static string VirSubTypeAsString(TAVVirSubType Par)
        {
            string str = "";
            switch (Par)
            {
                case TAVVirSubType.stVirus:
                    str = "Virus";
                    break;
                case TAVVirSubType.stWorm:
                    str = "Worm";
                    break;
                case TAVVirSubType.stTrojan:
                    str = "Trojan";
                    break;
                case TAVVirSubType.stTrojanKeyLogger:
                    str = "Trojan Key Logger";
                    break;
                case TAVVirSubType.stTrojanPswStealer:
                    str = "Trojan Passsword Stealer";
                    break;
                case TAVVirSubType.stOther:
                    str = "Other";
                    break;
            }
            return str;
        }

        /// <summary>
        /// raDeleted is shown as the command "Delete", while the performed-action member paDeleted
        /// below is shown as the result "Deleted".
        /// </summary>
        public enum TAVRecomendedAction
        {
            raNoAction = 0,
            raDeleted = 1,
            raInstallerNoAction = 2,
            raDisinfect = 3
        }

        /// <summary>
        /// raNoAction has no case and gives "", the same as any undeclared code.
        /// </summary>
        public static string VirRecomendedActionAsString(TAVRecomendedAction Par)
        {
            string str = "";
            switch (Par)
            {
                case TAVRecomendedAction.raDeleted:
                    str = "Delete";
                    break;
                case TAVRecomendedAction.raInstallerNoAction:
                    str = "Installer - No Action";
                    break;
                case TAVRecomendedAction.raDisinfect:
                    str = "Disinfect";
                    break;
            }
            return str;
        }

        /// <summary>
        /// paNoAction, like the other zero members, shows as an empty string.
        /// </summary>
        public enum TAVPerformAction
        {
            paNoAction = 0,
            paDisinfected = 1,
            paDeleted = 2,
            paPassed = 3
        }

        /// <summary>
        /// Three of the four members get text; paNoAction and any cast value outside 0 to 3 return
        /// "".
        /// </summary>
        public static string VirPerformActionAsString(TAVPerformAction Par)
        {
            string str = "";
            switch (Par)
            {
                case TAVPerformAction.paDisinfected:
                    str = "Disinfected";
                    break;
                case TAVPerformAction.paDeleted:
                    str = "Deleted";
                    break;
                case TAVPerformAction.paPassed:
                    str = "Passed";
                    break;
            }
            return str;
        }

        /// <summary>
        /// Only two service types are mapped: stINHTTP shows as "HTTP/FTP Proxy" and stMail as
        /// "SMTP"; every other TrafInsp.TAVServiceType value gives "".
        /// </summary>
        public static string AVServiceTypeAsString(TrafInsp.TAVServiceType Value)
        {
            string str = "";
            switch (Value)
            {
                case TrafInsp.TAVServiceType.stINHTTP:
                    str = "HTTP/FTP Proxy";
                    break;
                case TrafInsp.TAVServiceType.stMail:
                    str = "SMTP";
                    break;
            }
            return str;
        }
    }

    #endregion
}
