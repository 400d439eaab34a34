/*
 * Derives a string that identifies the device by trying several sources in order and keeping the
 * first non-empty one. The exception is SDK levels above 27, where the Android ID replaces
 * whatever was found earlier. The constructor runs the chain once and stores the result in
 * DeviceIdentificationProperty. The sources are the IMEI or telephony device ID of a ready SIM,
 * the build serial number, the Wi-Fi MAC address or a wlan interface address, and the secure
 * Android ID. Each source catches and logs its own exceptions, so a failing source leaves the
 * identifier as it was.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Android.OS;
using Android.Telephony;
using Java.Net;
using Java.Util;
using DorneLor.UI;
using log4net;
using LogManager = log4net.LogManager;

// ReSharper disable once CheckNamespace
namespace DorneLor.Helpers
{
    public class DeviceIdentificationHelper
    {
        private ILog _logger = LogManager.GetLogger("DeviceIdentificationHelper");
        private readonly ActivityMain _currentActivity;
        private readonly TelephonyManager _telephonyManager;
        private readonly WifiManager _wifiManager;
        

        #region public properties
        /// <summary>
        /// Holds the identifier computed in the constructor; it can be null or empty when no source
        /// produced a value.
        /// </summary>
        public string DeviceIdentificationProperty { get; set; } 
        #endregion

        public DeviceIdentificationHelper(ActivityMain currentActivity)
        {
            _currentActivity = currentActivity;
            DeviceIdentificationProperty = GetUniqueDeviceId();
        }

        /// <summary>
        /// Gets the unique device id.
        /// </summary>
        /// <returns>Returns the device identification string.</returns>
        private string GetUniqueDeviceId()
        {
            // Example on an SDK 30 device with a ready SIM: if the IMEI is found here, the SDK
            // check below still overwrites it with the Android ID, so an IMEI or serial only
            // survives on SDK 27 and below.
            var deviceIdentificationString = GetIMEIOrDeviceId();

            if (string.IsNullOrEmpty(deviceIdentificationString))
            {
                GetDeviceSerialNumber(ref deviceIdentificationString);
            }

            // GetAndroid_ID3 assigns unconditionally, so on these versions the earlier result is
            // discarded unless the lookup throws. The MAC fallback is used only on SDK 27 and
            // below.
            if ((int)Build.VERSION.SdkInt > 27)
            {
                GetAndroid_ID3(ref deviceIdentificationString);

                if (!string.IsNullOrEmpty(deviceIdentificationString))
                {
                    _logger.Info("Successfull deviceidentification with parameter4");
                }
            }
            else
            {
                if (string.IsNullOrEmpty(deviceIdentificationString))
                {
                    GetMacAdressOfDevice4(ref deviceIdentificationString);
                }
            }

            return deviceIdentificationString;
        }

        /// <summary>
        /// Reads the IMEI (or DeviceId below SDK 26) from the default SIM when it is ready.
        /// Otherwise it walks slot indices from 0 up to the number of active subscriptions and uses
        /// the first slot whose SIM is ready. Below SDK 26 a slot returning an empty ID is skipped
        /// and the search continues; from SDK 26 the first ready slot ends the loop. Returns null
        /// when no SIM is ready or no telephony service is available.
        /// </summary>
        private string GetIMEIOrDeviceId()
        {
            string getdeviceId = null;
            try
            {
                var telephonyManager = (TelephonyManager)_currentActivity.GetSystemService(Context.TelephonyService);
                if (telephonyManager != null)
                {
                    var simState = telephonyManager.SimState;
                    var imsi = telephonyManager.SimSerialNumber;

                    // Number of active subscriptions, used as the exclusive upper bound of the
                    // slot loop below; two active SIMs give slots 0 and 1. An exception here ends
                    // the whole lookup in the catch block.
                    var slotIndex = getSlotIndex();
                    if (simState == SimState.Ready)
                    {
                        if ((int)Build.VERSION.SdkInt < 26)
                        {
                            getdeviceId = telephonyManager.DeviceId;
                        }
                        else
                        {
                            getdeviceId = telephonyManager.Imei;
                        }
                    }
                    else
                    {
                        for (var i = 0; i < slotIndex; i++)
                        {
                            if (telephonyManager.GetSimState(i) == SimState.Ready)
                            {
                                if ((int)Build.VERSION.SdkInt < 26)
                                {
                                    getdeviceId = telephonyManager.GetDeviceId(i);

                                    if (getdeviceId.Length <= 0)
                                    {
                                        continue;
                                    }
                                    break;
                                }
                                else
                                {
                                    getdeviceId = telephonyManager.GetImei(i);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.ErrorFormat("Cant create UUID-Device Information1: ex" + e.Message);
            }

            if (!string.IsNullOrEmpty(getdeviceId))
            {
                _logger.Info("Successfull deviceidentification with parameter1");
            }

            return getdeviceId;
        }

        /// <summary>
        /// Overwrites the passed identifier with the secure Android ID regardless of its current
        /// value; only an exception leaves the old value unchanged.
        /// </summary>
        private void GetAndroid_ID3(ref string deviceIdentificationString)
        {
            try
            {
                deviceIdentificationString = Android.Provider.Settings.Secure.GetString(_currentActivity.ApplicationContext.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            }
            catch (Exception e)
            {
                _logger.Error("Cant create UUID-Device Information2: ex" + e);
            }

            if (!string.IsNullOrEmpty(deviceIdentificationString))
            {
                _logger.Info("Successfull deviceidentification with parameter4");
            }
        }

        /// <summary>
        /// Fills the identifier from Build.Serial only while it is still blank, and treats the
        /// literal "unknown" as no serial.
        /// </summary>
        private void GetDeviceSerialNumber(ref string deviceIdentificationString)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(deviceIdentificationString))
                {
                    if (!string.IsNullOrEmpty(Build.Serial) && Build.Serial != "unknown")
                    {
                        deviceIdentificationString = Build.Serial;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Cant create UUID-Device Information3: ex" + e);
            }

            if (!string.IsNullOrEmpty(deviceIdentificationString))
            {
                _logger.Info("Successfull deviceidentification with parameter2");
            }
        }

        /// <summary>
        /// Does nothing when an identifier is already present. It first asks WifiManager for the
        /// connection MAC. A blank result or 02:00:00:00:00:00 is discarded, and the wlan network
        /// interfaces are tried instead, then the Android ID as a last resort. When the interface
        /// check below returns false, the identifier is left null.
        /// </summary>
        private void GetMacAdressOfDevice4(ref string deviceIdentificationString)
        {

            if (string.IsNullOrWhiteSpace(deviceIdentificationString))
            {
                try
                {
                    WifiManager wifiManager = (WifiManager)_currentActivity.GetSystemService(Context.WifiService);
                    if (wifiManager != null)
                    {
                        deviceIdentificationString = wifiManager.ConnectionInfo.MacAddress;

                    }
                    if (string.IsNullOrWhiteSpace(deviceIdentificationString) || deviceIdentificationString == "02:00:00:00:00:00")
                    {
                        deviceIdentificationString = null;
                        List<NetworkInterface> networkInterfaces = new List<NetworkInterface>();
                        if (CheckMacAddressesAreUnique(ref networkInterfaces))
                        {
                            // With several interfaces the loop keeps overwriting, so the last one
                            // with a non-blank address wins. BitConverter gives dash-separated hex
                            // such as "0A-1B-2C", which becomes "0A:1B:2C".
                            foreach (NetworkInterface nio in networkInterfaces)
                            {
                                byte[] macBytes = nio.GetHardwareAddress();
                                string macAddress = BitConverter.ToString(macBytes);
                                if (!string.IsNullOrWhiteSpace(macAddress))
                                {
                                    deviceIdentificationString = macAddress.Trim().ToUpper().Replace("-", ":");
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(deviceIdentificationString))
                            {
                                _logger.Info("Successfull deviceidentification with parameter5");
                                return;
                            }
                            else
                            {
                                GetAndroid_ID3(ref deviceIdentificationString);
                                if (!string.IsNullOrEmpty(deviceIdentificationString))
                                {
                                    _logger.Info("Successfull deviceidentification with parameter4");

                                }
                            }
                        }
                    }
                    else
                    {
                        _logger.Info("Successfull deviceidentification with parameter3");

                    }
                }
                catch (Exception e)
                {
                    _logger.Error("Cant create UUID-Device Information4: ex" + e);
                }
            }
        }

        /// <summary>
        /// Get the slot index 
        /// </summary>
        public int getSlotIndex()
        {
            // Counts the active subscriptions; the subscription IDs are collected only to be
            // counted, so the result is a count, not an index.
            List<string> simList = new List<string>();

            var subascriptionManager = Android.Telephony.SubscriptionManager.From(_currentActivity.ApplicationContext);
            foreach (var a in subascriptionManager.ActiveSubscriptionInfoList)
            {
                simList.Add(a.SubscriptionId.ToString());
            }

            return simList.Count;
        }

        /// <summary>Check if all MAC addresses are same or not</summary>
        private bool CheckMacAddressesAreUnique(ref List<NetworkInterface> networkInterfaces)
        {
            // Keeps only interfaces whose name contains "wlan" in any letter case and returns them
            // through the ref list. Returns true for exactly one such interface. It also returns
            // true when none are found or the enumeration is null; the list is then empty and the
            // caller falls through to the Android ID. For two or more, every ordered pair,
            // including each interface with itself, goes through TestMacAddressesEqual, and a
            // single false makes the whole check false.
            bool areAddressesUnique = true;
            networkInterfaces = new List<NetworkInterface>();
            IEnumeration enumeration = NetworkInterface.NetworkInterfaces;
            if (enumeration != null)
            {
                while (enumeration.HasMoreElements)
                {
                    NetworkInterface networkInterface = (NetworkInterface)enumeration.NextElement();
                    if (networkInterface.Name.IndexOf("wlan", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        networkInterfaces.Add(networkInterface);
                    }
                }

                if (networkInterfaces.Count == 1)
                {
                    return true;
                }
                else
                {
                    foreach (var networkInterface in networkInterfaces)
                    {
                        foreach (var networkInterface2 in networkInterfaces)
                        {
                            if (!TestMacAddressesEqual(networkInterface, networkInterface2))
                            {
                                areAddressesUnique = false;
                                break;
                            }
                        }

                    }
                }

            }
            return areAddressesUnique;
        }

        /// <summary>
        /// Interfaces with different names always count as unequal. For the same name, it writes
        /// the formatted address to the console and returns the result of Equals on the two
        /// hardware address arrays.
        /// </summary>
        private bool TestMacAddressesEqual(NetworkInterface netIf1, NetworkInterface netIf2)
        {
            byte[] macBytes = null;
            byte[] macBytes2 = null;
            if (netIf1.Name.Equals(netIf2.Name))
            {
                macBytes = netIf1.GetHardwareAddress();
                macBytes2 = netIf2.GetHardwareAddress();

                string macAddress = BitConverter.ToString(macBytes);
                if (!string.IsNullOrWhiteSpace(macAddress))
                {
                    Console.WriteLine("mac: " + macAddress.Trim().ToUpper().Replace("-", ":"));
                }

                string macAddress2 = BitConverter.ToString(macBytes);
                if (!string.IsNullOrWhiteSpace(macAddress))
                {
                    Console.WriteLine("mac: " + macAddress2.Trim().ToUpper().Replace("-", ":"));
                }

                return macBytes.Equals(macBytes2);
            }

            return false;
        }
    }
}
