using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ServerApp
{
    /// <summary>
    /// This is a helper class used to verify or register a program with a file extension.
    /// </summary>
    internal static class AssociationRegistrationHelper
    {
        #region Methods

        /// <summary>
        /// Register a program with a file extension.
        /// </summary>
        /// <param name="fileExtension">The file extension to be associated with the program</param>
        /// <param name="fileType">The internal file type the file extension will associated with.</param>
        /// <param name="exeFullPathName">The full path name of the .exe program which handles the specific file extension.</param>
        /// <param name="friendlyName">The friendly name of the file type.</param>
        /// <param name="iconRelativePath">The icon resource path relative to the program (like "Resources\myfileicon.ico"). If empty, the default program icon is used.</param>
        /// <returns>Returns the result of the association.</returns>
        public static AssociationRegistrationStatus RegisterFileAssociation(string fileExtension, string fileType, string exeFullPathName, string friendlyName = "", string iconRelativePath = "")
        {
            AssociationRegistrationStatus associationRegistrationStatus = AssociationRegistrationStatus.AlreadyExist;
            RegistryKey key = null;
            RegistryKey commandLineKey = null;

            try //wrap the registration in a try-catch because security permission problems might arise...
            {
                key = Registry.ClassesRoot.OpenSubKey(fileExtension, true);

                //check if a given file extension is already registered...register it if it's not
                if (key == null)
                {
                    key = Registry.ClassesRoot.CreateSubKey(fileExtension);
                    associationRegistrationStatus = AssociationRegistrationStatus.Created;
                }

                key.SetValue("", fileType, RegistryValueKind.String); //write the file type value (the file internal name)
                key.Close();

                key = Registry.ClassesRoot.OpenSubKey(fileType, true);

                //if the file type does not exist - create it
                if (key == null)
                {
                    key = Registry.ClassesRoot.CreateSubKey(fileType);
                    associationRegistrationStatus = AssociationRegistrationStatus.Created;
                }

                //give a friendly name to the file type...
                if (!string.IsNullOrEmpty(friendlyName))
                {
                    key.SetValue("", friendlyName, RegistryValueKind.String);
                    associationRegistrationStatus = AssociationRegistrationStatus.Created;
                }

                //...give an icon to the file type
                if (!string.IsNullOrEmpty(iconRelativePath))
                {
                    commandLineKey = key.OpenSubKey("DefaultIcon", true);

                    if (commandLineKey == null)
                    {
                        commandLineKey = key.CreateSubKey("DefaultIcon");
                        associationRegistrationStatus = AssociationRegistrationStatus.Created;
                    }

                    commandLineKey.SetValue("", iconRelativePath, RegistryValueKind.String);
                    commandLineKey.Close();
                }

                //last, write the command line key - the path to the server program...
                commandLineKey = key.OpenSubKey(@"shell\open\command", true);

                if (commandLineKey == null)
                {
                    commandLineKey = key.CreateSubKey(@"shell\open\command");
                    associationRegistrationStatus = AssociationRegistrationStatus.Created;
                }

                commandLineKey.SetValue("", string.Format("\"{0}\" %1", exeFullPathName));
            }
            catch (UnauthorizedAccessException) //thrown in case of permission security problem
            {
                return AssociationRegistrationStatus.SecurityFailure;
            }
            catch (System.Security.SecurityException) //thrown in case of permission security problem
            {
                return AssociationRegistrationStatus.SecurityFailure;
            }
            catch (Exception ex) //catch all other exceptions
            {
                System.Diagnostics.Debug.WriteLine(ex.ToString());
            }
            finally //cleanup
            {
                if (key != null)
                {
                    key.Close();
                }

                if (commandLineKey != null)
                {
                    commandLineKey.Close();
                }
            }

            return associationRegistrationStatus;
        }

        /// <summary>
        /// Check if the program has registered a given file extension.
        /// </summary>
        /// <param name="fileExtension">The file extension to be checked for association registration</param>
        /// <param name="fileType">The internal file type the file extension will associated with.</param>
        /// <param name="exeFullPathName">The full path name of the .exe program - for which an association is being checked.</param>
        /// <returns>Returns the result of the association.</returns>
        public static AssociationRegistrationStatus CheckFileAssociation(string fileExtension, string fileType, string exeFullPathName)
        {
            AssociationRegistrationStatus associationRegistrationStatus = AssociationRegistrationStatus.DoesNotExist;
            RegistryKey key = null;
            RegistryKey commandLineKey = null;

            try //wrap the check in a try-catch because security permission problems might arise...
            {
                key = Registry.ClassesRoot.OpenSubKey(fileExtension, false);

                //if the key is null - there isn't an association...
                if (key == null)
                {
                    return associationRegistrationStatus;
                }

                key.Close();
                key = Registry.ClassesRoot.OpenSubKey(fileType, false);

                //no file type registered
                if (key == null)
                {
                    return associationRegistrationStatus;
                }

                commandLineKey = key.OpenSubKey(@"shell\open\command");

                //no shell\open\command registered
                if (commandLineKey == null)
                {
                    return associationRegistrationStatus;
                }

                string commandLineValue = commandLineKey.GetValue("") as string;

                if (commandLineValue != null)
                {
                    string commandLineShouldBe = string.Format("\"{0}\" %1", exeFullPathName);

                    //if the shell open command is registered to this assembly - ok...
                    if (commandLineValue.CompareTo(commandLineShouldBe) == 0)
                    {
                        return AssociationRegistrationStatus.AlreadyExist;
                    }
                    else //else - there is an association - but it's a wrong assembly...
                    {
                        return AssociationRegistrationStatus.WrongRegistration;
                    }
                }
            }
            catch (UnauthorizedAccessException) //thrown in case of permission security problem
            {
                return AssociationRegistrationStatus.SecurityFailure;
            }
            catch (System.Security.SecurityException) //thrown in case of permission security problem
            {
                return AssociationRegistrationStatus.SecurityFailure;
            }
            catch (Exception ex) //catch all other exceptions
            {
                System.Diagnostics.Debug.WriteLine(ex.ToString());
            }
            finally //cleanup
            {
                if (key != null)
                {
                    key.Close();
                }

                if (commandLineKey != null)
                {
                    commandLineKey.Close();
                }
            }

            return associationRegistrationStatus;
        }

        /// <summary>
        /// Register a program to handle a specific URI protocol
        /// </summary>
        /// <param name="protocol">The protocol for which the executable is registered to handle</param>
        /// <param name="exeFullPathName">The full path name of the .exe program which handles the specific file extension.</param>
        /// <param name="friendlyName">The friendly name of the protocol</param>
        /// <param name="iconRelativePath">The icon resource path relative to the program (like "Resources\\myfileicon.ico"). If empty, the default program icon is used.</param>
        /// <returns>Returns the result of the protocol association.</returns>
        public static AssociationRegistrationStatus RegisterProtocolAssociation(string protocol, string exeFullPathName, string friendlyName = "", string iconRelativePath = "")
        {
            AssociationRegistrationStatus associationRegistrationStatus = AssociationRegistrationStatus.AlreadyExist;
            RegistryKey key = null;
            RegistryKey commandLineKey = null;

            try //wrap the registration in a try-catch because security permission problems might arise...
            {
                key = Registry.ClassesRoot.OpenSubKey(protocol, true);

                //check if a given protocol is already registered...register it if it isn't
                if (key == null)
                {
                    key = Registry.ClassesRoot.CreateSubKey(protocol);
                    associationRegistrationStatus = AssociationRegistrationStatus.Created;
                }

                key.SetValue("", string.Format("URL:{0}", friendlyName), RegistryValueKind.String); //write the protocol friendly name
                key.SetValue("URL Protocol", "", RegistryValueKind.String); //mark the key as a URL protocol
                                                                            //...give an icon to the protocol
                if (!string.IsNullOrEmpty(iconRelativePath))
                {
                    commandLineKey = key.OpenSubKey("DefaultIcon", true);

                    if (commandLineKey == null)
                    {
                        commandLineKey = key.CreateSubKey("DefaultIcon");
                        associationRegistrationStatus = AssociationRegistrationStatus.Created;
                    }

                    commandLineKey.SetValue("", iconRelativePath, RegistryValueKind.String);
                    commandLineKey.Close();
                }

                //last, write the command line key - the path to the server program...
                commandLineKey = key.OpenSubKey(@"shell\open\command", true);

                if (commandLineKey == null)
                {
                    commandLineKey = key.CreateSubKey(@"shell\open\command");
                    associationRegistrationStatus = AssociationRegistrationStatus.Created;
                }

                commandLineKey.SetValue("", string.Format("\"{0}\" %1", exeFullPathName));
            }
            catch (UnauthorizedAccessException) //thrown in case of permission security problem
            {
                return AssociationRegistrationStatus.SecurityFailure;
            }
            catch (System.Security.SecurityException) //thrown in case of permission security problem
            {
                return AssociationRegistrationStatus.SecurityFailure;
            }
            catch (Exception ex) //catch all other exceptions
            {
                System.Diagnostics.Debug.WriteLine(ex.ToString());
            }
            finally //cleanup
            {
                if (key != null)
                {
                    key.Close();
                }

                if (commandLineKey != null)
                {
                    commandLineKey.Close();
                }
            }

            return associationRegistrationStatus;
        }

        #endregion
    }
}
