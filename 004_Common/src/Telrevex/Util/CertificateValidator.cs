/*
 * Decides whether a server certificate is accepted, for use as the process-wide
 * ServicePointManager.CertificatePolicy that DirectFileDownloader.SetCertificates installs.
 * CheckValidationResult accepts only the zero problem code and rejects every other one. The static
 * certificates array and the static Equals let the downloader skip installing a new policy when
 * the requested list matches the stored one.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net;

namespace Telrevex.Util
{
	/// <summary>
	/// Certificate policy that validates certificate problems.
	/// </summary>
	public class CertificateValidator : ICertificatePolicy 
	{
        /// <summary>
        /// Shared by all instances. The downloader assigns it just before installing a new policy,
        /// and Equals reads it.
        /// </summary>
        public static string[] certificates;
        
        /// <summary>
        /// These are the problem codes compared against certificateProblem. The hex literals exceed
        /// int.MaxValue, so unchecked casts store them as negative ints that match the int
        /// parameter.
        /// </summary>
        public enum CertProblem
        {
            CertVALID = 0,
            CertEXPIRED = unchecked((int)0x800B0101L),//CertificateException
            CertVALIDITYPERIODNESTING  = unchecked((int)0x800B0102L),  
            CertROLE  = unchecked((int)0x800B0103L),   //CertificateException
            CertPATHLENCONST  = unchecked((int)0x800B0104L),   
            CertCRITICAL  = unchecked((int)0x800B0105L),   
            CertPURPOSE  = unchecked((int)0x800B0106L),  
            CertISSUERCHAINING  = unchecked((int)0x800B0107L),  
            CertMALFORMED  = unchecked((int)0x800B0108L),  
            CertUNTRUSTEDROOT  = unchecked((int)0x800B0109L), //CertificateException
            CertCHAINING  = unchecked((int)0x800B010AL),   
            CertREVOKED  = unchecked((int)0x800B010BL),  
            CertUNTRUSTEDTESTROOT  = unchecked((int)0x800B010CL),  
            CertREVOCATION_FAILURE  = unchecked((int)0x800B010DL),  
            CertCN_NO_MATCH  = unchecked((int)0x800B010EL),   
            CertWRONG_USAGE  = unchecked((int)0x800B010FL),  
            CertUNTRUSTEDCA  = unchecked((int)0x800B0110L)  //CertificateException

        };

		/// <summary>
		/// Implementation of ICertificatePolicy interface method CheckValidationResult.
		/// </summary>
		/// <param name="srvPoint">The ServicePoint for this certificate</param>
		/// <param name="certificate">The server certificate</param>
		/// <param name="request">The WebRequest for this certificate</param>
		/// <param name="certificateProblem">An error code from certificate validation</param>
        //!!! note: the caller will not recover after this method returned a false cert.
        public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
        {
            // Starts false, so only the zero code can turn it true. The expired branch and the
            // logging branch both return false.
            bool b = false;

            if (certificateProblem == (int)CertProblem.CertVALID)
            {
                b = true;
            }
            else if (certificateProblem == (int)CertProblem.CertEXPIRED)
            {
                 b = false;
            }
            else
            {
                Console.WriteLine("Error type code {0} occur while validating certificate.", certificateProblem);
            }

            return ( b ); 
        }

        /// <summary>
        /// Compares certs with the stored array regardless of order. Both null counts as equal and
        /// one null as unequal; after that, length and membership decide. Membership is checked one
        /// way only, so stored {"x","y"} against certs {"x","x"} returns true.
        /// </summary>
        public static bool Equals(string[] certs)
        {
            if (certs == null && certificates == null)
            {
                return true;
            }

            if (
                (certs == null && certificates != null)
                || (certs != null && certificates == null))
            {
                return false;               
            }

            if (certs.Length != certificates.Length)
            {
                return false;              
            }

            // string[] implements IList, so Contains uses ordinal, case-sensitive string equality.
            System.Collections.IList cs = certificates;
            foreach (string s in certs)
            {
                if (!cs.Contains(s))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// With certificates null, the first two calls print False and then True. After the same
        /// two names are stored, the third prints True, and the three-name array prints False on
        /// the length check.
        /// </summary>
        public static void Main()
        {
            string[] a = new string[]{"first.example", "second.example"};

            Console.WriteLine(Equals(a));
            Console.WriteLine(Equals(null));

            certificates = new string[]{"first.example", "second.example"};

            Console.WriteLine(Equals(a));

            a = new string[]{"first.example", "second.example", "third.example"};

            Console.WriteLine(Equals(a));
        }
	}
}
