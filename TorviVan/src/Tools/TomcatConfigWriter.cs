/*
 * Rewrites blocks inside Tomcat configuration files by replacing the lines between marker lines.
 * Each Write method builds a list of XML lines and passes it to InsertToFile. InsertToFile reads
 * the file, finds two marker lines, drops everything strictly between them and inserts the new
 * lines in that gap. Paths are relative to the working directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.IO;
using System.Net.NetworkInformation;
using TorviVan.Tools;

namespace TorviVan.Tools
{
	public class TomcatConfigWriter
	{
		private const string TomcatUsers = @"..\tomcat\conf\tomcat-users.xml";
		private const string Server = @"..\tomcat\conf\server.xml";
		private const string Web = @"..\tomcat\webapps\polywall\WEB-INF\web.xml";
		/// <summary>
		/// Separator marks a block by appearing on two lines; Separator1 and Separator2 are
		/// distinct start and end markers used for the HTTPS attribute block in server.xml.
		/// </summary>
		private const string Separator = @"<!--!-->";
		private const string Separator1 = @"sep1=""""";
		private const string Separator2 = @"sep2=""""";

		public static void Main(string[] args)
		{
			// Runs each writer with sample values; the second WriteUsers call replaces the block
			// again, leaving only the role line.
			WriteUsers(new Dictionary<string, string> {{"user1", "password1"}, {"user2", "password2"}});
			WriteUsers(new Dictionary<string, string>());
			WriteRealm("ldap://203.0.113.10:389", @"corp\user", @"<password>",
				"OU=Company,DC=corp,DC=example", "(&#38;(objectCategory=person)(objectClass=user)(mailnickname={0}))");
			WriteSecurity(true);
		}

		public static bool WriteUsers(Dictionary<string, string> users)
		{
			var data = new List<string>
			{
				"<role rolename=\"tomcatusers\"/>",
            };
			// Each password is stored as the value returned by TrialInfoReader.GetMd5Hash, which
			// the MemoryRealm line in WriteRealm reads with digest="MD5".
			data.AddRange(users.Select(user => string.Format("<user username=\"{0}\" password=\"{1}\" roles=\"tomcatusers\"/>", user.Key, TrialInfoReader.GetMd5Hash(user.Value))));
			return InsertToFile(TomcatUsers, data, true);
		}

		public static bool WriteRealm(string connectionUrl, string connectionName, string connectionPassword, string userBase, string userSearch)
		{
			var data = new List<string>
			{
				"<Realm className=\"org.apache.catalina.realm.CombinedRealm\">",
				"<Realm className=\"org.apache.catalina.realm.MemoryRealm\" digest=\"MD5\" digestEncoding=\"UTF-8\"/>",
				"<Realm className=\"org.apache.catalina.realm.JNDIRealm\"",
				};
			// HTML encoding turns quotes and ampersands into entities, so the values cannot end
			// the attribute early.
			data.Add(string.Format("connectionURL=\"{0}\"", WebUtility.HtmlEncode(connectionUrl)));
			data.Add(string.Format("connectionName=\"{0}\"", WebUtility.HtmlEncode(connectionName)));
			data.Add(string.Format("connectionPassword=\"{0}\"", WebUtility.HtmlEncode(connectionPassword)));
			data.Add(string.Format("userBase=\"{0}\"", WebUtility.HtmlEncode(userBase)));
			data.Add(string.Format("userSubtree=\"{0}\"", "true"));
			data.Add(string.Format("userSearch=\"{0}\"", WebUtility.HtmlEncode(userSearch)));
			data.Add(string.Format("commonRole=\"{0}\"/>", "ldapusers"));
			data.Add("</Realm>");
			return InsertToFile(Server, data, true);
		}

		public static bool WriteSecurity(bool write)
		{
			// Passing false leaves the list empty, so the block between the markers is cleared and
			// no constraint is written.
			var data = new List<string>();
			if (write)
				data = new List<string>
				{
					"<security-constraint>",
					"<web-resource-collection>",
					"<url-pattern>/designer/*</url-pattern>",
					"</web-resource-collection>",
					"<auth-constraint>",
					"<role-name>tomcatusers</role-name>",
					"<role-name>ldapusers</role-name>",
					"</auth-constraint>",
					"</security-constraint>",
					"<login-config>",
					"<auth-method>BASIC</auth-method>",
					"</login-config>"
				};

			return InsertToFile(Web, data, true);
		}

		public static bool WriteHttps(bool write)
		{
			var data = new List<string>();
			if (write)
				data = new List<string>
				{
					"SSLEnabled=\"true\"",
					"scheme=\"https\"",
					"secure=\"true\"",
					"clientAuth=\"false\"",
					"sslProtocol=\"TLS\"",
					"keystoreFile=\"conf\\polywall.keystore\"",
					"keystorePass=\"polywall\""
				};

			return InsertToFile(Server, data, false);
		}

		private static bool InsertToFile(string filePath, IEnumerable<string> data, bool oneSep)
		{
			try
			{
				var lines = File.ReadAllLines(filePath).ToList();
				int curr, next;
				if (oneSep)
					FindSepIndexes(ref lines, Separator, out curr, out next);
				else
					FindSepIndexes(ref lines, Separator1, Separator2, out curr, out next);
				lines.RemoveRange(curr + 1, next - curr - 1);
				lines.InsertRange(curr + 1, data);
				File.WriteAllLines(filePath, lines.ToArray());
				return true;
			}
			catch
			{
				return false;
			}
		}

		private static void FindSepIndexes(ref List<string> lines, string sep, out int firstIndex, out int secondIndex)
		{
			// Returns the first two lines that contain the marker as a substring; later
			// occurrences are ignored.
			firstIndex = -1;
			secondIndex = -1;
			for (int i = 0; i < lines.Count; i++)
			{
				if (lines[i].Contains(sep))
				{
					if (firstIndex < 0)
					{
						firstIndex = i;
					}
					else
					{
						secondIndex = i;
						break;
					}
				}
			}
		}

		private static void FindSepIndexes(ref List<string> lines, string sep1, string sep2, out int firstIndex, out int secondIndex)
		{
			firstIndex = -1;
			secondIndex = -1;
			for (int i = 0; i < lines.Count; i++)
			{
				// The start marker must come before the end marker: with the end marker at 5 and
				// the start at 8, RemoveRange gets a negative count and InsertToFile returns
				// false.
				if (lines[i].Contains(sep1))
					firstIndex = i;
				else if (lines[i].Contains(sep2))
					secondIndex = i;

				if (firstIndex > -1 && secondIndex > -1)
					break;
			}
		}
	}
}
