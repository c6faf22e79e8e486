using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Configuration.Install;
using System.Collections;
using System.Diagnostics;

using System.Security;
using System.Security.Policy;
using System.Security.Permissions;
using System.IO;

namespace TfsOutlookAddin
{
    /// <summary>
    /// Picked up by the setup project's custom actions because of RunInstaller; Install adds the
    /// code group and Uninstall removes the same one, found again by name.
    /// </summary>
    [RunInstaller(true)]
    public class InstallerSecurity : Installer
    {
         private readonly bool debugBreakOnInstall = false;  //use it to debug the setup application

        /// <summary>
        /// Compared against PolicyLevel.Label, so it has to match the label of the machine level
        /// exactly; if nothing matches, GetPolicyLevel throws.
        /// </summary>
        private readonly string installPolicyLevel = "Machine";  //catch only CAS policies at the machine level
        private readonly string namedPermissionSet = "FullTrust";  //permission set name
        private readonly string codeGroupDescription = "VSTO Permissions for TFS Outllok addin";
        private readonly string productName = "Team System Outlook Addin"; 
        private readonly string fileName = "TfsOutlook.log";  //will be used to log errors if there is any during the installation process

        /// <summary>
        /// Filled in lazily by CodeGroupName. ConfigureCodeAccessSecurity reads this field
        /// directly, so it depends on GetCodeGroup having run first to set it.
        /// </summary>
        private string codeGroupName = string.Empty;

        //required by the visual designer to be invoked simply by constructor call InstallerSecurity() from the setup project
        private System.ComponentModel.IContainer components = null;

        public InstallerSecurity()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Name of the code group to be added to the .NET security policy
        /// </summary>
        private string CodeGroupName
        {
            get
            {
                //you can customize the code group name here!
                if (codeGroupName.Length == 0)
                {
                    // Adding the install path to the name makes each install location its own
                    // group. For example, installing to C:\Apps\Addin\ gives "Team System Outlook
                    // Addin [C:\Apps\Addin\*]".
                    codeGroupName = productName + " [" + InstallDirectory + "]";
                }
                return codeGroupName;
            }
        }

        /// <summary>
        /// Install directory, this will also be a membership condition to our code group
        /// </summary>
        private string InstallDirectory
        {
            get
            {
                // Only set when the installer runs under an install context; if "assemblypath" is
                // missing, the Substring call below throws.
                string assemblyPath = Context.Parameters["assemblypath"];
                // Drops the file name, leaving the folder with no trailing backslash. For example,
                // C:\Apps\Addin\x.dll becomes C:\Apps\Addin.
                string path = assemblyPath.Substring(0, assemblyPath.LastIndexOf(@"\"));
                if (!path.EndsWith(@"\"))
                    path += @"\";
                // The trailing * makes the UrlMembershipCondition match every assembly under the
                // folder. Callers that need a plain file path strip it again with TrimEnd('*').
                path += @"*";
                return path;
            }
        }

        /// <summary>
        /// Adds the code group to the Machine policy. Note that the code group created here
        /// is added under All_Code; which is a system provided unremovable code group. Custom
        /// code groups are added under All_Code node also!.
        /// </summary>
        private void ConfigureCodeAccessSecurity()
        {
            //get the Machine policy
            PolicyLevel policyLevel = GetPolicyLevel();

            //add the custom code group only if it did not exist
            if (GetCodeGroup(policyLevel) == null)
            {
                //create the permission set with full trust
                PermissionSet permissionSet = new NamedPermissionSet(namedPermissionSet);

                //create the mebership condition
                IMembershipCondition membershipCondition = new UrlMembershipCondition(this.InstallDirectory);

                //create the policy statement
                PolicyStatement policyStatement = new PolicyStatement(permissionSet);

                //create the code groupw
                CodeGroup codeGroup = new UnionCodeGroup(membershipCondition, policyStatement);
                codeGroup.Description = codeGroupDescription;
                // Uses the field rather than the property. This is only non-empty because
                // GetCodeGroup just called CodeGroupName, so keep that call ahead of this line.
                codeGroup.Name = codeGroupName;

                //add code group to the machine policy
                policyLevel.RootCodeGroup.AddChild(codeGroup);

                //save the policy
                SecurityManager.SavePolicy();
            }
        }

        /// <summary>
        /// Gets the Machine policy level
        /// </summary>       
        private PolicyLevel GetPolicyLevel()
        {
            PolicyLevel policyLevel = null;

            IEnumerator policyEnumerator = SecurityManager.PolicyHierarchy();
            while (policyEnumerator.MoveNext())
            {
                PolicyLevel tmpPolicyLevel = (PolicyLevel)policyEnumerator.Current;
                // Ordinal comparison of the label, so the match is case-sensitive.
                if (tmpPolicyLevel.Label.CompareTo(installPolicyLevel) == 0)
                {
                    policyLevel = tmpPolicyLevel;
                    break;
                }
            }

            if (policyLevel == null)
                throw new ApplicationException("Could not find Machine Policy level. Code Access Security is not configured for this application.");

            return policyLevel;
        }

        /// <summary>
        /// Gets the code group if any exist in the Root policy level
        /// </summary>
        private CodeGroup GetCodeGroup(PolicyLevel policyLevel)
        {
            foreach (CodeGroup tmpCodeGroup in policyLevel.RootCodeGroup.Children)
            {
                // Only the direct children of the root group are checked; a group with the same
                // name nested deeper is not found.
                if (tmpCodeGroup.Name.CompareTo(CodeGroupName) == 0)
                {
                    return tmpCodeGroup;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the code group from the Machine Policy
        /// </summary>
        private void UninstallCodeAccessSecurity()
        {
            //get the Machine policy
            PolicyLevel policyLevel = GetPolicyLevel();
            // When the group is missing, uninstall does nothing and the policy is not saved.
            CodeGroup codeGroup = GetCodeGroup(policyLevel);

            //delete the code group
            if (codeGroup != null)
            {
                policyLevel.RootCodeGroup.RemoveChild(codeGroup);

                //save the policy
                SecurityManager.SavePolicy();
            }
        }

        #region Overrides

        public override void Install(IDictionary stateSaver)
        {

            try
            {
                // The base install runs first, so Context and its parameters are in place before
                // InstallDirectory is read.
                base.Install(stateSaver);
                if (debugBreakOnInstall)
                    Debugger.Break();
                ConfigureCodeAccessSecurity();
            }
            catch (Exception ex)
            {
                SaveExpToFile(ex);
                // This message reads InstallDirectory again, so if the original failure came from
                // a missing assemblypath, this line throws out of the catch block too.
                MessageBox.Show("Unable to install code access security: (Check " + InstallDirectory.TrimEnd('*') + fileName + 
                                " for details) \nyou may add the code access manually");
                // Rollback is called from inside Install itself; the exception is swallowed here,
                // so the outer installation carries on.
                Rollback(stateSaver);
            }
        }

        public override void Uninstall(IDictionary savedState)
        {
            try
            {
                if (debugBreakOnInstall)
                    Debugger.Break();
                // The base uninstall runs before the code group is removed; any failure is logged
                // and shown, and uninstall does not stop.
                base.Uninstall(savedState);
                UninstallCodeAccessSecurity();
            }
            catch (Exception ex)
            {
                SaveExpToFile(ex);
                MessageBox.Show("Unable to uninstall code access security: (Check " + fileName + " for details) \n\n" + ex.ToString());
            }
        }
        #endregion Overrides

        /// <summary>
        /// Log the exceptions to a file that exists in the install directory
        /// </summary>
        /// <param name="ex"></param>
        private void SaveExpToFile(Exception ex)
        {
            try
            {
                // Opens in append mode, so each failure adds a block to the log file in the
                // install folder.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(InstallDirectory.TrimEnd('*') + fileName, true))
                {
                    sw.WriteLine("------------------------------------------------------");
                    sw.WriteLine("Exception");
                    sw.WriteLine("Message : " + ex.Message);
                    sw.WriteLine("StackTrace : " + ex.StackTrace);
                    sw.WriteLine("ToString : " + ex.ToString());
                    sw.WriteLine("------------------------------------------------------");
                }
            }
            catch (System.Exception tx)
            {
                // A logging failure must never hide the original exception, so it is only written
                // to the console.
                Console.WriteLine(tx.ToString());
                //ignore it
            }
        }

        #region Vs  stuffs

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

     
       
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();			
        }

        #endregion
    }

}
