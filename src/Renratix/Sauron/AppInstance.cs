/*
 * Describes one app install on one device: packed app and OS version codes with their dotted
 * names, a device type, screen and device sizes, and a 64-bit instance ID guarded by its own lock.
 * Read and Write move the fields through a binary stream in one fixed order, and Read derives the
 * version names from the codes with DecodeVersion. EncodeVersion turns a version string into the
 * packed code that DecodeVersion turns back into text. Equals, Matches and GetHashCode compare the
 * codes, device type and sizes, but never the version names.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Text;
using Renratix.Util;


namespace Renratix.Sauron {
    /// <summary>
    /// This class contains information about devices information, app version, platform, OS version, screen size 
    /// and a unique id.
    /// </summary>
    public class AppInstance {

        /// <summary>
        /// All fields stay at zero or null, and the ID stays 0, until Read or the setters fill
        /// them.
        /// </summary>
        public AppInstance () {}

        /// <summary>
        /// The version names are stored exactly as given, not derived from the codes, and the
        /// instance ID stays 0.
        /// </summary>
        public AppInstance(long version, String versionName, String deviceType, long osVersion, String osVersionName, int screenWidth, int screenHeight, int deviceWidth, int deviceHeight) {
            Version = version;
            VersionName = versionName;
            DeviceType = deviceType;
            OsVersion = osVersion;
            OsVersionName = osVersionName;
            ScreenWidth = screenWidth;
            ScreenHeight = screenHeight;
            DeviceWidth = deviceWidth;
            DeviceHeight = deviceHeight;
        }

        /// <summary>
        /// Gets App version code
        /// </summary>
        /// <value>Builds numbers</value>
        public long Version { get; private set; }

        /// <summary>
        /// Gets App version name
        /// </summary>
        /// <value>Version name</value>
        public String VersionName { get; private set; }

        /// <summary>
        /// Gets Device type
        /// </summary>
        /// <value>Device type</value>
        public String DeviceType { get; private set; }

        /// <summary>
        /// Gets Os version 
        /// </summary>
        /// <value>Os version</value>
        public long OsVersion { get; private set; }

        /// <summary>
        /// Gets Os version name
        /// </summary>
        /// <value>Os version name</value>
        public String OsVersionName { get; private set; }

        /// <summary>
        /// Gets Screen width
        /// </summary>
        /// <value>Screen width</value>
        public int ScreenWidth { get; private set; }

        /// <summary>
        /// Gets Screen height
        /// </summary>
        /// <value>Screen height</value>
        public int ScreenHeight { get; private set; }

        /// <summary>
        /// Gets Device width
        /// </summary>
        /// <value>Device width</value>
        public int DeviceWidth { get; private set; }

        /// <summary>
        /// Gets Device height
        /// </summary>
        /// <value>Device height</value>
        public int DeviceHeight { get; private set; }
		
        /// <summary>
        /// Read and written through the accessors under appInstanceIDLock, so one thread can set
        /// the ID while another reads it.
        /// </summary>
        private ulong appInstanceID;
		private object appInstanceIDLock = new object();

        public ulong GetAppInstanceID () {
			lock (appInstanceIDLock) {
            	return appInstanceID;
			}
        }

        public void SetAppInstanceID (ulong newID) {
			lock (appInstanceIDLock) {
            	appInstanceID = newID;
			}
        }

        public override bool Equals (object o) {
            if (!(o is AppInstance)) {
                return false;
            }

            // o is typed as object, so this is a reference comparison, a shortcut before comparing
            // field by field.
            if (this == o) {
                return true;
            }

            AppInstance a = (AppInstance)o;
            return 
                ObjectUtil.IsEqual(Version, a.Version) && 
                ObjectUtil.IsEqual(DeviceType, a.DeviceType) && 
                ObjectUtil.IsEqual(OsVersion, a.OsVersion) && 
                ObjectUtil.IsEqual(ScreenWidth, a.ScreenWidth) && 
                ObjectUtil.IsEqual(ScreenHeight, a.ScreenHeight) && 
                ObjectUtil.IsEqual(DeviceWidth, a.DeviceWidth) && 
                ObjectUtil.IsEqual(DeviceHeight, a.DeviceHeight) &&
                appInstanceID == a.appInstanceID;
        }

        /// <summary>
        /// Uses the same fields as Equals minus the ID, so it stays true after SetAppInstanceID
        /// changes only the ID.
        /// </summary>
        public bool EqualsExceptForAppInstanceID (AppInstance other) {
            return 
                ObjectUtil.IsEqual(Version, other.Version) && 
                ObjectUtil.IsEqual(DeviceType, other.DeviceType) && 
                ObjectUtil.IsEqual(OsVersion, other.OsVersion) && 
                ObjectUtil.IsEqual(ScreenWidth, other.ScreenWidth) && 
                ObjectUtil.IsEqual(ScreenHeight, other.ScreenHeight) && 
                ObjectUtil.IsEqual(DeviceWidth, other.DeviceWidth) && 
                ObjectUtil.IsEqual(DeviceHeight, other.DeviceHeight);
        }
		
		/// <summary>
		/// Determines whether this instance matches the specified other <see cref="Renratix.Sauron.AppInstance"/>.
		/// </summary>
		/// <param name="other">Other.</param>
		/// <remarks>Note that this isn't the same as Equals, as it does not care about ID such that an instance will appear to match itself before and after being modified by the server</remarks>
		public bool Matches (AppInstance other) {
			// A shared ID only counts when it is nonzero, so two instances that both still hold 0
			// fall through to the field comparison.
			lock (appInstanceIDLock) {
				if (appInstanceID == other.appInstanceID && appInstanceID != 0) {
					return true;
				}
			}

			return EqualsExceptForAppInstanceID(other);
		}

        /// <summary>
        /// Each nonzero field adds its hash to the sum and the ID adds ID % 97, so objects equal
        /// under Equals get the same code; the int sum wraps on overflow.
        /// </summary>
        public override int GetHashCode() {
            return 
                   (Version != 0 ? Version.GetHashCode() : 0 ) + 
                   (DeviceType != null ? DeviceType.GetHashCode() : 0 ) +
                   (OsVersion != 0 ? OsVersion.GetHashCode() : 0 ) +
                   (ScreenWidth != 0 ? ScreenWidth.GetHashCode() : 0 ) + 
                   (ScreenHeight != 0 ? ScreenHeight.GetHashCode() : 0 ) +
                   (DeviceWidth != 0 ? DeviceWidth.GetHashCode() : 0 ) +
                   (DeviceHeight != 0 ? DeviceHeight.GetHashCode() : 0 ) + (int)(GetAppInstanceID() % 97);
        }

        /// <summary>
        /// The field order must match Write: uint version, UTF device type, uint OS version, four
        /// unsigned shorts, then an unsigned long ID that is always read.
        /// </summary>
        public object Read(ExtendedDataInputStream input) {
            Version = input.ReadUnsignedInt();
            VersionName = DecodeVersion(Version);
            DeviceType = input.ReadUTF();
            OsVersion = input.ReadUnsignedInt();
            OsVersionName = DecodeVersion(OsVersion);
            ScreenWidth = input.ReadUnsignedShort();
            ScreenHeight = input.ReadUnsignedShort();
            DeviceWidth = input.ReadUnsignedShort();
            DeviceHeight = input.ReadUnsignedShort();
            SetAppInstanceID(input.ReadUnsignedLong());
            return null;
        }

        /// <summary>
        /// Same order as Read, but the ID is written only when includeAppInstanceID is true, and
        /// Read cannot parse a stream that lacks it.
        /// </summary>
        public object Write(ExtendedDataOutputStream output, bool includeAppInstanceID) {
            output.WriteUnsignedInt(Version);
            output.WriteUTF(DeviceType);
            output.WriteUnsignedInt(OsVersion);
            output.WriteShort(ScreenWidth);
            output.WriteShort(ScreenHeight);
            output.WriteShort(DeviceWidth);
            output.WriteShort(DeviceHeight);
            if(includeAppInstanceID)
             {
                output.WriteUnsignedLong(GetAppInstanceID());
             }
            return null;
        }

         /// <summary>
         /// Sums a different reduction of each nonzero field, e.g. width 1280 adds 1280/7 = 182 and
         /// height 720 adds 720/5 = 144. DeviceType adds the first four bytes of its UTF-8 MD5 hash
         /// read as an Int32.
         /// </summary>
         public long Check(object checkInfo = null) {
            long result = 
                (Version != 0 ? Version / 2 : 0 ) + 
                (DeviceType != null ? BitConverter.ToInt32(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(DeviceType)), 0) : 0 ) +
                (OsVersion != 0 ? OsVersion % 17: 0 ) +
                (ScreenWidth != 0 ? ScreenWidth / 7: 0 ) + 
                (ScreenHeight != 0 ? ScreenHeight / 5: 0 ) +
                (DeviceWidth != 0 ? DeviceWidth/3 : 0 ) +
                (DeviceHeight != 0 ? DeviceHeight % 11 : 0 ) + (long)(GetAppInstanceID() % 97);
            return result;
        }

        public static long EncodeVersion(String fullVersionString) {
            try {
                if (fullVersionString == null) {
                    return 0;
                }

                // Picks the first run of one to four dot-separated digit groups, so "v1.2.3-beta"
                // becomes "1.2.3"; a string with no digits returns 0.
                Match mat = Regex.Match(fullVersionString, @"(([0-9])+\.){0,3}([0-9])+");
                String version = null;
                if (mat.Success) {
                    int index = mat.Index;
                    int length = mat.Length;
                    version = fullVersionString.Substring(index, length);
                }

                if (version == null) {
                    return 0;
                }

                long vCode = 0;
                int lastDot = 0, idx = 0, byteIndex = 0;
                char[] cVersion = version.ToCharArray();
                // Each pass scans to the next dot, parses that piece and places it one byte lower
                // than the last, so the first number fills the top byte: "1.2.3" gives 1<<24 |
                // 2<<16 | 3<<8 = 16909056.
                for (; byteIndex < 4; byteIndex++) {
                    while (idx < cVersion.Length) {
                        if (Char.IsDigit(cVersion[idx])) {
                            idx++;
                        }
                        else if (cVersion[idx] == '.') {
                            break;

                        }
                        else {
                            throw new Exception("Invalid character");
                        }
                    }
                    // An empty piece, such as one between two adjacent dots, throws and ends in
                    // the catch below.
                    if (lastDot == idx) {
                        throw new Exception("Bad dot formatting");
                    }
                    long piece = int.Parse(version.Substring(lastDot, idx-lastDot));
                    vCode |= piece << (3 - byteIndex) * 8;
                    lastDot = idx +1;
                    idx = lastDot;

                    if (lastDot >= version.Length) {
                        break;
                    }
                }

                if (lastDot < version.Length) {
                    throw new Exception("Version too long");
                }

                return vCode;

            }
            catch (Exception e) {
                // Every failure is logged and yields 0, the same code a null string gives.
                Sauron.Instance.LogWarning("Invalid version number " + fullVersionString + e.ToString ());
                return 0;
            }
            
        }

        public static String DecodeVersion(long codedVersion) {
            StringBuilder bob = new StringBuilder();
            bool hasPopulated = false;

            int maxByteCount = 4;
            for (int byteIndex = 0; byteIndex < maxByteCount; byteIndex++) {
                // The uint cast keeps only the low 32 bits; bytes are read lowest first and each
                // is prepended, so the text ends up in high-to-low order.
                long vByte = ((uint)codedVersion >> (byteIndex * 8)) & 0xFF;
                // Zero low bytes are skipped until a nonzero byte appears, and the top byte is
                // always written. For 16909056, byte 0 is skipped and bytes 3, 2 and 1 give
                // "1.2.3". Code 0 gives "0", and "1.0" decodes as "1".
                bool wantsInsert = vByte != 0 || byteIndex == maxByteCount-1 || hasPopulated;
                if (wantsInsert) {
                    if (hasPopulated) {
                        bob.Insert(0, '.');
                    }
                    bob.Insert(0, vByte.ToString());
                    hasPopulated = true;
                }
            }

            return bob.ToString();
        }
    }
}
