/*
 * Builds fixed-length command frames for a device, sends them over a client connection, and passes
 * values to another window through window messages. Every sendCMD method follows the same
 * sequence. It creates an LCommand from a length and a type constant, stamps it with the machine
 * and device IDs from the DeviceProvision, and takes its byte package. It then writes five serial
 * bytes near the end, stores an XOR checksum in the second-to-last byte, logs the frame, and sends
 * it only when a client is given. The order matters because the checksum covers the serial bytes.
 * The message helpers find a target window by class name and send it two command values through
 * COPYDATASTRUCT, with or without a copied byte buffer.
 */
using System;

namespace D500point4
{
     /// <summary>
     /// Has only static members. Callers pass the payload, a connection and the provisioning record
     /// on every call, and nothing is kept between calls.
     /// </summary>
     internal class CMDSender
    {
          
          

             /// <summary>
             /// Sends the input-selection frame with m_data as the payload. devp must not be null,
             /// because its machine ID, device ID and serial bytes are read before anything is
             /// checked. When mcilent is null, the frame is still built, checksummed and logged,
             /// but it is not sent.
             /// </summary>
             public static void sendCMD_Input_Select(byte[] m_data, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  // This constant sizes the LCommand and also bounds the checksum loop below. The
                  // array returned by the package call must therefore be at least this long, or
                  // the loop reads past its end.
                  int iDataLength = Final.LEN_INPUTSELECT;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_INPUTSELECT);
                  // The IDs are set on the command object before its package is built, which is
                  // the only point in this method where the object becomes bytes.
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  // This array is replaced by the package returned two steps later, so its
                  // zero-filled contents are not what gets sent.
                  byte[] sendbuffer = new byte[iDataLength];


                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(m_data);

                  // Copies the first five bytes of pDevSNONumber into indexes Length-7 through
                  // Length-3. For a 12-byte frame those are indexes 5 to 9, which leaves index 10
                  // for the checksum and index 11 as LCommand produced it. Array.Copy throws if
                  // pDevSNONumber has fewer than five bytes or the frame is shorter than seven.
                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  // The XOR starts from byte 0 and folds in every later byte up to iDataLength-1
                  // except the checksum slot. Example for a 4-byte frame 0x10, 0x03, slot, 0x05:
                  // 0x10^0x03 = 0x13, and 0x13^0x05 = 0x16, which goes into index 2.
                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       // Skipping index iDataLength-2 keeps whatever the package left in the
                       // checksum slot out of the sum. The final byte of the frame is still
                       // included.
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  // This runs after the serial copy, so the checksum covers the serial bytes.
                  // Computing it before the copy would send a checksum that no longer matches the
                  // frame.
                  sendbuffer[iDataLength - 2] = byCheckXor;
                  // Logs the finished frame, checksum included, even when no client was supplied,
                  // so a dry run with a null client still shows the exact bytes.
                  CommLibrary.IPProces.printAryByte("send Input Select :-- ", sendbuffer);


                  //send
                  if (mcilent != null)
                  {
                       // sendByte gets the whole frame. Nothing in this method waits for a reply,
                       // reads one or reports whether delivery worked.
                       mcilent.sendByte(sendbuffer);
                  }


             }
             /// <summary>
             /// Sends a gain frame with LEN_GAIN and TYPE_GAIN. It also dumps the buffer at three
             /// stages, which lets the log separate what LCommand produced from what this method
             /// changed afterwards.
             /// </summary>
             public static void sendCMD_GAIN(byte[] mData, CommLibrary.Cilent cilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_GAIN;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_GAIN);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];
                  // The first dump shows the newly allocated array, which holds only zeros because
                  // C# zero-fills new byte arrays. It is not the array that gets sent.
                  CommLibrary.IPProces.printAryByte("command cmd byte 1:-- ", sendbuffer);


                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(mData);
                   // The second dump is the package exactly as LCommand built it, before the
                   // serial bytes and checksum are applied.
                   CommLibrary.IPProces.printAryByte("command cmd byte 2:-- ", sendbuffer);

                   // Comparing the second and third dumps shows which five bytes the serial number
                   // overwrote, at Length-7 to Length-3.
                   Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);
                  CommLibrary.IPProces.printAryByte("command cmd byte 3:-- ", sendbuffer);


                   // The same exclusion rule applies here as in the other senders: index
                   // iDataLength-2 is left out of the XOR so the checksum does not include itself.
                   byte byCheckXor = sendbuffer[0];
                   for (int i = 1; i < iDataLength; i++)
                   {
                       if (i != iDataLength - 2)
                           byCheckXor ^= sendbuffer[i];
                   }

                   // Overwrites whatever LCommand left in the checksum slot. The final byte after
                   // it keeps its packaged value and was already folded into the XOR.
                   sendbuffer[iDataLength - 2] = byCheckXor;
                   CommLibrary.IPProces.printAryByte("send Gain :-- ", sendbuffer);


                   //send
                   if (cilent != null)
                   {
                       cilent.sendByte(sendbuffer);
                   }


             }
             /// <summary>
             /// Sends a mute frame from mData with LEN_MUTE and TYPE_MUTE. A null cilent means the
             /// frame is only logged.
             /// </summary>
             public static void sendCMD_MUTE(byte[] mData, CommLibrary.Cilent cilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_MUTE;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_MUTE);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(mData);

                  // The serial offset comes from sendbuffer.Length, while the checksum loop and
                  // slot come from iDataLength. Both point at the same frame only when the package
                  // length equals LEN_MUTE.
                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  // The running value starts at byte 0, so a one-byte frame would leave the
                  // checksum equal to that byte. Real frames must be at least seven bytes to hold
                  // the serial field.
                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send Mute :-- ", sendbuffer);

                  //send
                  if (cilent != null)
                  {
                       cilent.sendByte(sendbuffer);
                  }


             }
             /// <summary>
             /// Sends a delay frame. Only the constants and the log label differ from the mute
             /// sender, so any change to the frame layout has to be repeated by hand in every
             /// sender here.
             /// </summary>
             public static void sendCMD_DELAY(byte[] mData, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_DELAY;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_DELAY);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(mData);

                  // Example for a 10-byte frame: the serial bytes land at indexes 3 to 7, the
                  // checksum at 8, and the XOR covers indexes 0 to 7 and 9.
                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  // The checksum slot is indexed from the constant rather than from
                  // sendbuffer.Length, so the constant must match the packaged length for the slot
                  // to land where the receiver expects it.
                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send Delay :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }
             /// <summary>
             /// Sends an invert frame built from mData with LEN_INVERT and TYPE_INVERT. The null
             /// check on cilent is the only guard, and a null devp or mData reaches the code that
             /// reads them.
             /// </summary>
             public static void sendCMD_INVERT(byte[] mData, CommLibrary.Cilent cilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_INVERT;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_INVERT);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(mData);

                  // The serial bytes go in before the XOR below; keep that order if more fields
                  // are added.
                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send Invert :-- ", sendbuffer);

                  //send
                  if (cilent != null)
                  {
                       cilent.sendByte(sendbuffer);
                  }


             }
             /// <summary>
             /// Sends an EQ frame with meqData as the payload. This method does no length or range
             /// check on meqData, so the payload must already have the layout the package call
             /// expects for TYPE_EQ.
             /// </summary>
             public static void sendCMD_EQ(byte[] meqData, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  // LEN_EQ has to agree with what getPackage_withDataArray returns for TYPE_EQ,
                  // because the checksum loop runs to this constant and not to the returned
                  // array's length.
                  int iDataLength = Final.LEN_EQ;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_EQ);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(meqData);

                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  // The checksum byte is the last change before the frame is logged and sent, so
                  // nothing after this point may alter the frame.
                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send EQ  :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }
             /// <summary>
             /// Sends the EQ bypass frame. Its constants are LEN_EQ_ALLBYPASS and
             /// TYPE_EQ_ALLBYPASS, not names built from the method name, so trace the wire type
             /// through the constants.
             /// </summary>
             public static void sendCMD_EQ_BYPASS(byte[] meqData, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_EQ_ALLBYPASS;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_EQ_ALLBYPASS);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(meqData);

                  // The five serial bytes sit directly before the checksum slot and the final
                  // byte, the same position as in every other sender.
                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send EQ_ByPass :-- ", sendbuffer);


                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }
             /// <summary>
             /// Sends an HLP frame carrying meqData, with the same build, serial insertion,
             /// checksum and optional send as the EQ sender.
             /// </summary>
             public static void sendCMD_HLP(byte[] meqData, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_HLP;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_HLP);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(meqData);

                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  // The checksum is stored at iDataLength-2; for a 20-byte frame that is index 18,
                  // and index 19 stays part of the sum.
                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send HLP :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }
             /// <summary>
             /// Sends a limiter frame with meqData as the payload, built and sent the same way as
             /// the filter frames above.
             /// </summary>
             public static void sendCMD_LIMITER(byte[] meqData, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_LIMITER;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_LIMITER);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(meqData);

                  // If LEN_LIMITER is ever changed, the serial field moves with the end of the
                  // returned array, because its offset is counted back from the array length.
                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send Limiter :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }
             /// <summary>
             /// Sends an EQ flat frame. The length constant is spelled LEN_EQFLAT while the type is
             /// TYPE_EQ_FLAT, so both must be updated together if either is renamed.
             /// </summary>
             public static void sendCMD_EQ_FLAT(byte[] meqData, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_EQFLAT;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_EQ_FLAT);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(meqData);

                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  // Like the other senders, this overwrites the slot rather than checking it, so
                  // the package's original value there is discarded.
                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send EQ Flat :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }

             /// <summary>
             /// Sends a meter frame with m_data as the payload. Any reply is not read in this
             /// method, because it only sends and returns.
             /// </summary>
             public static void sendCMD_METER(byte[] m_data, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_METER;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_METER);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];


                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(m_data);

                  // Serial bytes go in at Length-7 here as in every sender, so one frame layout
                  // serves all the command types.
                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send Meter  :-- ", sendbuffer);


                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }

             /// <summary>
             /// Sends the work-mode change frame with LEN_WORKMODE and TYPE_WORKMODE. The payload
             /// in m_data goes unchanged to the package call.
             /// </summary>
             public static void sendCMD_ChangeWorkMode(byte[] m_data, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_WORKMODE;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_WORKMODE);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];


                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(m_data);

                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  // Example: if bytes 0 to 3 are 0xAA, 0x01, 0x02, 0x03 and nothing else is set,
                  // the XOR so far is 0xAA^0x01 = 0xAB, then 0xA9, then 0xAA.
                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send WorkMode :-- ", sendbuffer);


                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }
             /// <summary>
             /// Sends a temperature frame from mData, with the same null-client behaviour as the
             /// other senders: built and logged but not sent.
             /// </summary>
             public static void sendCMD_TEMPERATURE(byte[] mData, CommLibrary.Cilent cilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_TEMPERATURE;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_TEMPERATURE);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(mData);

                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send Temperature :-- ", sendbuffer);

                  //send
                  if (cilent != null)
                  {
                       cilent.sendByte(sendbuffer);
                  }


             }
             /// <summary>
             /// Sends an acknowledgement with no payload. getPackage_withoutDataArray builds the
             /// frame, and the serial bytes and checksum are still added, so LEN_ACK must be at
             /// least seven.
             /// </summary>
             public static void sendCMD_ACK(CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_ACK;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_ACK);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  // For payload-free frames too, the package call below supplies the array that is
                  // actually sent.
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withoutDataArray();

                  // Without a payload, the serial number and checksum are the only frame bytes
                  // this method sets itself; the rest come from LCommand and the IDs.
                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("Send Ack :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }

             /// <summary>
             /// Sends a load frame carrying meqData, following the same five steps as the other
             /// payload senders.
             /// </summary>
             public static void sendCMD_LOAD(byte[] meqData, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_LOAD;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_LOAD);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(meqData);

                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  // Filling the checksum slot last keeps it correct for the exact bytes logged and
                  // sent on the next lines.
                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send Load :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }

             /// <summary>
             /// Sends a device-name request with no payload, built with getPackage_withoutDataArray
             /// and LEN_GET_DEVICENAME.
             /// </summary>
             public static void sendCMD_GETDEVICENAME(CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_GET_DEVICENAME;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_GET_DEVICENAME);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withoutDataArray();

                  // The request still carries the serial bytes, so devp.pDevSNONumber must be
                  // filled even though there is no payload.
                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("Send GetDeviceName :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }
             /// <summary>
             /// Sends a device-name set frame with meqData as the payload. This method does not pad
             /// or trim meqData, so it must already fit what LEN_SET_DEVICENAME expects.
             /// </summary>
             public static void sendCMD_SET_DEVICENAME(byte[] meqData, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_SET_DEVICENAME;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_SET_DEVICENAME);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(meqData);

                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  // For the set-name frame, the checksum covers the name bytes placed by LCommand
                  // together with the serial bytes copied above.
                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send SetDeviceName :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }

             /// <summary>
             /// Sends a recall frame with no payload, using getPackage_withoutDataArray and
             /// LEN_RECALL.
             /// </summary>
             public static void sendCMD_RECALL(CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_RECALL;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_RECALL);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withoutDataArray();

                  // The serial insertion is identical to the payload senders, so payload-free
                  // frames are stamped with the same device serial.
                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send Recall :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }

             /// <summary>
             /// Sends a noise-gate frame with m_data. Here the serial copy follows the package call
             /// with no blank line, but the sequence is unchanged.
             /// </summary>
             public static void sendCMD_NOISEGATE(byte[] m_data, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_NOISE_GATE;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_NOISE_GATE);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(m_data);
                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  // The checksum slot is iDataLength-2 regardless of command type, so every frame
                  // ends with the checksum and then one more byte.
                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send NoiseGate :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }
             /// <summary>
             /// Sends a lock frame with m_data as the payload, using LEN_LOCK and TYPE_LOCK.
             /// </summary>
             public static void sendCMD_LOCK(byte[] m_data, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_LOCK;

                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_LOCK);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(m_data);
                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  // The same checksum rules apply here: start at index 0, skip iDataLength-2, and
                  // include the final byte.
                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send Lock :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }
             /// <summary>
             /// Sends a PIN-change frame with m_data. The bytes are logged in full through
             /// printAryByte like every other frame, so they appear in the log.
             /// </summary>
             public static void sendCMD_CHANGEPIN(byte[] m_data, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_CHANGEPIN;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_CHANGEPIN);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(m_data);
                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send ChangePIN :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }

             /// <summary>
             /// Requests the preset name list with a payload-free frame of length
             /// LEN_GETPRESETSNAMELIST.
             /// </summary>
             public static void sendCMD_GETPRESETSNAMELIST(CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_GETPRESETSNAMELIST;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_GETPRESETSNAMELIST);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withoutDataArray();

                  // The serial bytes are written into the package before checksumming, which
                  // matches the payload senders' layout.
                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send GetPresetsList :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }
             /// <summary>
             /// Sends a preset-name set frame carrying data, logged under the label
             /// SetPresetsName(SaveSinglePresets).
             /// </summary>
             public static void sendCMD_SETPRESETSNAME(byte[] data, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_SETPRESETSNAME;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_SETPRESETSNAME);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(data);

                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  // The checksum is set just before the frame is logged under that combined label.
                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send SetPresetsName(SaveSinglePresets)  :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }
             /// <summary>
             /// Sends a single-preset frame with data as the payload, using LEN_SENDSINGLEPRESETS.
             /// A short or long data array is handled only by whatever the package call does with
             /// it.
             /// </summary>
             public static void sendCMD_SENDSINGLEPRESETS(byte[] data, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_SENDSINGLEPRESETS;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_SENDSINGLEPRESETS);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(data);

                  // Preset payloads can be large, but the serial field still sits at a fixed
                  // offset from the end: for a 100-byte frame that is indexes 93 to 97.
                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send SingelPresetsToDSP :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }

             }
             /// <summary>
             /// Requests a single preset. Unlike the other request senders, it takes a payload in
             /// data, which is passed to getPackage_withDataArray.
             /// </summary>
             public static void sendCMD_GETSINGLEPRESETS(byte[] data, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_GETSINGLEPRESETS;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_GETSINGLEPRESETS);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(data);

                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  // Checksum slot for LEN_GETSINGLEPRESETS; the final byte after it is included in
                  // the XOR.
                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send GetSingelPresetsToPC :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }
             /// <summary>
             /// Requests all presets with a payload-free frame of length LEN_GETALLPRESETS.
             /// </summary>
             public static void sendCMD_GETALLPRESETS(CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_GETALLPRESETS;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_GETALLPRESETS);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withoutDataArray();

                  // The serial copy and checksum below make this request frame follow the same
                  // layout as the commands that carry data.
                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send GetAllPresets :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }
             /// <summary>
             /// Sends all presets at once with data as the payload. Like the other payload senders,
             /// it has no separate branch for an empty array.
             /// </summary>
             public static void sendCMD_SENDALLPRESETS(byte[] data, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_SENDALLPRESETS;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_SENDALLPRESETS);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(data);

                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  // The XOR runs over the whole LEN_SENDALLPRESETS frame, so its cost grows with
                  // the frame length but needs no other state.
                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send  AllPresetsToDSP :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }
             }

             /// <summary>
             /// Sends a delete-single-preset frame with data, using LEN_DELETESINGEPRESETS and
             /// TYPE_DELETESINGEPRESETS.
             /// </summary>
             public static void sendCMD_DELETESINGLEPRESET(byte[] data, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_DELETESINGEPRESETS;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_DELETESINGEPRESETS);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(data);

                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  // The checksum is written into the second-to-last byte of the delete frame
                  // before it is logged.
                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send  DeleteSinglePresets :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }

             /// <summary>
             /// Sends a load-presets frame with data as the payload, using LEN_LOADPRESETS.
             /// </summary>
             public static void sendCMD_LOADPRESETS(byte[] data, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_LOADPRESETS;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_LOADPRESETS);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(data);

                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  // As in the other senders, the checksum is computed over the frame after the
                  // serial insertion.
                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send LoadPresets :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }
             }
             /// <summary>
             /// Sends the load-default-preset frame with data, using LEN_LOADDEFAULTPRESET and
             /// TYPE_LOADDEFAULTPRESET.
             /// </summary>
             public static void sendCMD_LOADDEFAULTPRESETS(byte[] data, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_LOADDEFAULTPRESET;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_LOADDEFAULTPRESET);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];

                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(data);

                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  // The checksum slot is iDataLength-2; the byte after it keeps its packaged value
                  // and was counted in the XOR.
                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send  load default preset :-- ", sendbuffer);

                  //send
                  if (mcilent != null)
                  {
                       mcilent.sendByte(sendbuffer);
                  }


             }

             /// <summary>
             /// Overload for a TCP_Comm_Client: it builds the same SCAND500 frame as the
             /// CommLibrary.Cilent overload below but delivers it with Send. The compiler picks the
             /// overload from the static type of the second argument, so a bare null literal there
             /// is ambiguous and does not compile.
             /// </summary>
             public static void sendCMD_SCAND500(byte[] data, Library_For_All.Communication_Class.TCP_Comm_Client mcilent, CommLibrary.DeviceProvision devp)
             {
                  int iDataLength = Final.LEN_SCAND500;

                  // cmd class
                  Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_SCAND500);
                  loc_Lcmd.ID_Machine = devp.pMachineID;
                  loc_Lcmd.Device_ID = devp.pDeviceID;
                  byte[] sendbuffer = new byte[iDataLength];


                  // get cmd array data
                  sendbuffer = loc_Lcmd.getPackage_withDataArray(data);

                  // Frame building matches the other overload step for step, so both transports
                  // put the same bytes on the wire for the same data and devp.
                  Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                  byte byCheckXor = sendbuffer[0];
                  for (int i = 1; i < iDataLength; i++)
                  {
                       if (i != iDataLength - 2)
                            byCheckXor ^= sendbuffer[i];
                  }

                  sendbuffer[iDataLength - 2] = byCheckXor;
                  CommLibrary.IPProces.printAryByte("send  SCAND500 :-- ", sendbuffer);


                  //send
                  if (mcilent != null)
                  {
                       // Send on the TCP client is the only delivery call in this class other than
                       // sendByte.
                       mcilent.Send(sendbuffer);
                  }

              }
               /// <summary>
               /// Sends the SCAND500 frame over a CommLibrary.Cilent with sendByte. Keep this body
               /// in step with the TCP overload above so both produce identical frames.
               /// </summary>
               public static void sendCMD_SCAND500(byte[] data, CommLibrary.Cilent mcilent, CommLibrary.DeviceProvision devp)
               {
                   int iDataLength = Final.LEN_SCAND500;

                   // cmd class
                   Lib.Controls.LCommand loc_Lcmd = new Lib.Controls.LCommand(iDataLength, Final.TYPE_SCAND500);
                   loc_Lcmd.ID_Machine = devp.pMachineID;
                   loc_Lcmd.Device_ID = devp.pDeviceID;
                   byte[] sendbuffer = new byte[iDataLength];


                   // get cmd array data
                   sendbuffer = loc_Lcmd.getPackage_withDataArray(data);

                   Array.Copy(devp.pDevSNONumber, 0, sendbuffer, sendbuffer.Length - 7, 5);

                   byte byCheckXor = sendbuffer[0];
                   for (int i = 1; i < iDataLength; i++)
                   {
                       if (i != iDataLength - 2)
                           byCheckXor ^= sendbuffer[i];
                   }

                   // The checksum position and rule match the TCP overload, which lets the
                   // receiver check frames the same way whichever overload sent them.
                   sendbuffer[iDataLength - 2] = byCheckXor;
                   CommLibrary.IPProces.printAryByte("send  SCAND500 :-- ", sendbuffer);


                   //send
                   if (mcilent != null)
                   {
                       mcilent.sendByte(sendbuffer);
                   }

                  }
          


        /// <summary>
        /// Copies tdata into unmanaged memory and sends it, with hCMD and lCMD, to the first window
        /// whose class name is strClass, as message MSG. If tdata is null or no window is found,
        /// the method returns after a debug line, so callers get no failure signal.
        /// </summary>
        public static void sendMsgWithData(string strClass, int MSG, byte[] tdata, int hCMD, int lCMD = 0)
        {
             // This check comes first because tdata.Length is read below for both the struct and
             // the allocation.
             if (tdata == null)
             {
                  System.Diagnostics.Debug.WriteLine("data is null array ,so return");
                  return ;
             }
             // A null window title makes the search match on class name alone.
             IntPtr ptrWnd = CommLibrary.MessageHelper.FindWindow(strClass, null);
             if (ptrWnd == IntPtr.Zero)
             {
                  System.Diagnostics.Debug.WriteLine("No find the window,or the handle is null");
                  return ;
             }

             // dLength gives the receiver the byte count behind hData; preWph and preWpl carry the
             // two command values, with lCMD defaulting to 0.
             CommLibrary.COPYDATASTRUCT cds = new CommLibrary.COPYDATASTRUCT();
             cds.dLength = tdata.Length;
             cds.preWph = hCMD;
             cds.preWpl = lCMD;

             // The managed array is handed over as a raw pointer, so its bytes are copied into an
             // AllocHGlobal block of exactly tdata.Length bytes.
             IntPtr ptrCopyData = System.Runtime.InteropServices.Marshal.AllocHGlobal(tdata.Length);
             cds.hData = ptrCopyData;
             System.Runtime.InteropServices.Marshal.Copy(tdata, 0, cds.hData, tdata.Length);


             // IntPtr.Zero is passed as the wParam, so the command values reach the receiver only
             // inside the struct.
             CommLibrary.MessageHelper.SendMessage(ptrWnd, MSG, IntPtr.Zero, ref cds);

             // The block is freed only after SendMessage returns, so it stays allocated for the
             // whole call; freeing it earlier would hand the receiver a released pointer.
             System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrCopyData);
        }

             /// <summary>
             /// Sends MSG with only the two command values to the window of class strClass. With no
             /// buffer attached, nothing is allocated or freed, and dLength is not assigned here.
             /// </summary>
             public static void sendMsgWithoutData(string strClass, int MSG, int hCMD, int lCMD)
        {
             // This uses the same class-name-only search as sendMsgWithData; a missing window ends
             // the call after a debug line.
             IntPtr ptrWnd = CommLibrary.MessageHelper.FindWindow(strClass, null);
             if (ptrWnd == IntPtr.Zero)
             {
                  System.Diagnostics.Debug.WriteLine(" ;(T_T); No find the window,or the handle is null");
                  return;
             }

             CommLibrary.COPYDATASTRUCT cds = new CommLibrary.COPYDATASTRUCT();
             cds.preWph = hCMD;
             cds.preWpl = lCMD;
             // No data block is attached, so there is nothing to release after the call returns.
             cds.hData = IntPtr.Zero;


             CommLibrary.MessageHelper.SendMessage(ptrWnd, MSG, IntPtr.Zero, ref cds);
        }


        /// <summary>
        /// Notifies the window of class Final.CGNewDevNameGUIClass with message
        /// ChangeDevName_MSG_Transfer, passing hcmd and lcmd through sendMsgWithoutData with no
        /// data buffer.
        /// </summary>
        public static void sendMSG_note_ChangeDevName(int hcmd, int lcmd)
        {
            sendMsgWithoutData(Final.CGNewDevNameGUIClass, Final.ChangeDevName_MSG_Transfer, hcmd, lcmd);
        }
    
     }
}
