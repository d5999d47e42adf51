/*
 * Turns the configuration held in this object's properties into binary parameter blocks and writes
 * one group of them to the device per call. WriteParameters picks the group from the ReadLevel
 * value. It then fills zero-initialised byte buffers whose sizes and offsets depend on
 * fwVerIntRepr, wraps each buffer in a query from ConstructWrite1103Query,
 * ConstructWrite1103QueryX7 or ConstructTransparentQuery, and sends it with ExecRequest. The sends
 * run strictly in sequence, and a failed ExecRequest ends the call with false, except for the
 * Modbus relay write. The addressList argument supplies the host:port entries for the socket and
 * server groups, and writekey is handed to every 1103-style query.
 */
namespace EL3100Config
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using static PeltaDor.Modbus;
    using System.ComponentModel;
    using System.Windows.Controls;
    using System.Windows;
    using Microsoft.Win32;
    using System.IO.Ports;
    using PeltaDor;
    using static PeltaDor.Enums;
    #endregion
    public partial class DeviceClass : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns true when every send it attempts succeeds. It also returns true when the level,
        /// or the firmware check inside its block, leads to nothing being sent. It returns false at
        /// the first send that fails, and any writes already sent in this call are not reverted.
        /// Bad text in addressList or in the string properties raises an exception instead of
        /// returning false.
        /// </summary>
        public bool WriteParameters(ReadLevel level, string addressList, string writekey = "")
        {
            // In demo mode nothing is built or sent, and the call reports success at once.
            if (DemoMode) return true;
            byte[] result;
            // The SMS group is made of twelve notification blocks, one per input, written in this
            // fixed order: GPIO1 to GPIO3, EL1501X1 to EL1501X8, then the SIM-change block. Each
            // block becomes its own query and its own send.
            if (level == ReadLevel.ReadSMSParameters)
            {

                // Values of fwVerIntRepr below 66416 use the short 164-byte block that holds a
                // single phone number. Higher values take the 452-byte layout in the else branch,
                // which holds ten phone slots.
                if (fwVerIntRepr < 66416)
                {
                    // Block layout: rise message at 0 to 63, fall message at 64 to 127, phone at
                    // 128 to 159, reaction delay from 160, and the enable flag at 162 to 163. New
                    // arrays are zero-filled, so shorter strings end up NUL-padded inside their
                    // slots.
                    byte[] aGPIO1 = new byte[164];
                    byte[] aGPIO2 = new byte[164];
                    byte[] aGPIO3 = new byte[164];
                    byte[] aEL1501X1 = new byte[164];
                    byte[] aEL1501X2 = new byte[164];
                    byte[] aEL1501X3 = new byte[164];
                    byte[] aEL1501X4 = new byte[164];
                    byte[] aEL1501X5 = new byte[164];
                    byte[] aEL1501X6 = new byte[164];
                    byte[] aEL1501X7 = new byte[164];
                    byte[] aEL1501X8 = new byte[164];
                    byte[] aSIMCard = new byte[164];

                    // Encoding.ASCII turns any non-ASCII character into '?', and a null string
                    // throws. A string longer than its slot is not cut. Its tail runs into the
                    // next slot until that slot is written. Text longer than the space left in the
                    // array makes CopyTo throw.
                    Encoding.ASCII.GetBytes(this.GPIO1_RiseMessage).CopyTo(aGPIO1, 0);
                    Encoding.ASCII.GetBytes(this.GPIO1_FallMessage).CopyTo(aGPIO1, 64);
                    Encoding.ASCII.GetBytes(this.GPIO1_Phone).CopyTo(aGPIO1, 128);
                    // BitConverter writes in the machine's byte order. The flag is a 2-byte
                    // ushort, 1 or 0, placed at 128 + 32 + 2 = 162, so it fills the last two bytes
                    // and the block ends exactly at 164.
                    BitConverter.GetBytes(this.GPIO1_ReactionDelay).CopyTo(aGPIO1, 128 + 32);
                    BitConverter.GetBytes(this.GPIO1_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aGPIO1, 128 + 32 + 2);

                    // GPIO2 and GPIO3 repeat the GPIO1 layout field for field, each from its own
                    // set of properties.
                    Encoding.ASCII.GetBytes(this.GPIO2_RiseMessage).CopyTo(aGPIO2, 0);
                    Encoding.ASCII.GetBytes(this.GPIO2_FallMessage).CopyTo(aGPIO2, 64);
                    Encoding.ASCII.GetBytes(this.GPIO2_Phone).CopyTo(aGPIO2, 128);
                    BitConverter.GetBytes(this.GPIO2_ReactionDelay).CopyTo(aGPIO2, 128 + 32);
                    BitConverter.GetBytes(this.GPIO2_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aGPIO2, 128 + 32 + 2);

                    Encoding.ASCII.GetBytes(this.GPIO3_RiseMessage).CopyTo(aGPIO3, 0);
                    Encoding.ASCII.GetBytes(this.GPIO3_FallMessage).CopyTo(aGPIO3, 64);
                    Encoding.ASCII.GetBytes(this.GPIO3_Phone).CopyTo(aGPIO3, 128);
                    BitConverter.GetBytes(this.GPIO3_ReactionDelay).CopyTo(aGPIO3, 128 + 32);
                    BitConverter.GetBytes(this.GPIO3_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aGPIO3, 128 + 32 + 2);

                    // The eight EL1501X blocks use the same 164-byte layout. They are always
                    // filled here, even when the firmware check below leaves them unsent.
                    Encoding.ASCII.GetBytes(this.EL1501X1_RiseMessage).CopyTo(aEL1501X1, 0);
                    Encoding.ASCII.GetBytes(this.EL1501X1_FallMessage).CopyTo(aEL1501X1, 64);
                    Encoding.ASCII.GetBytes(this.EL1501X1_Phone).CopyTo(aEL1501X1, 128);
                    BitConverter.GetBytes(this.EL1501X1_ReactionDelay).CopyTo(aEL1501X1, 128 + 32);
                    BitConverter.GetBytes(this.EL1501X1_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aEL1501X1, 128 + 32 + 2);

                    Encoding.ASCII.GetBytes(this.EL1501X2_RiseMessage).CopyTo(aEL1501X2, 0);
                    Encoding.ASCII.GetBytes(this.EL1501X2_FallMessage).CopyTo(aEL1501X2, 64);
                    Encoding.ASCII.GetBytes(this.EL1501X2_Phone).CopyTo(aEL1501X2, 128);
                    BitConverter.GetBytes(this.EL1501X2_ReactionDelay).CopyTo(aEL1501X2, 128 + 32);
                    BitConverter.GetBytes(this.EL1501X2_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aEL1501X2, 128 + 32 + 2);

                    Encoding.ASCII.GetBytes(this.EL1501X3_RiseMessage).CopyTo(aEL1501X3, 0);
                    Encoding.ASCII.GetBytes(this.EL1501X3_FallMessage).CopyTo(aEL1501X3, 64);
                    Encoding.ASCII.GetBytes(this.EL1501X3_Phone).CopyTo(aEL1501X3, 128);
                    BitConverter.GetBytes(this.EL1501X3_ReactionDelay).CopyTo(aEL1501X3, 128 + 32);
                    BitConverter.GetBytes(this.EL1501X3_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aEL1501X3, 128 + 32 + 2);

                    Encoding.ASCII.GetBytes(this.EL1501X4_RiseMessage).CopyTo(aEL1501X4, 0);
                    Encoding.ASCII.GetBytes(this.EL1501X4_FallMessage).CopyTo(aEL1501X4, 64);
                    Encoding.ASCII.GetBytes(this.EL1501X4_Phone).CopyTo(aEL1501X4, 128);
                    BitConverter.GetBytes(this.EL1501X4_ReactionDelay).CopyTo(aEL1501X4, 128 + 32);
                    BitConverter.GetBytes(this.EL1501X4_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aEL1501X4, 128 + 32 + 2);

                    Encoding.ASCII.GetBytes(this.EL1501X5_RiseMessage).CopyTo(aEL1501X5, 0);
                    Encoding.ASCII.GetBytes(this.EL1501X5_FallMessage).CopyTo(aEL1501X5, 64);
                    Encoding.ASCII.GetBytes(this.EL1501X5_Phone).CopyTo(aEL1501X5, 128);
                    BitConverter.GetBytes(this.EL1501X5_ReactionDelay).CopyTo(aEL1501X5, 128 + 32);
                    BitConverter.GetBytes(this.EL1501X5_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aEL1501X5, 128 + 32 + 2);

                    Encoding.ASCII.GetBytes(this.EL1501X6_RiseMessage).CopyTo(aEL1501X6, 0);
                    Encoding.ASCII.GetBytes(this.EL1501X6_FallMessage).CopyTo(aEL1501X6, 64);
                    Encoding.ASCII.GetBytes(this.EL1501X6_Phone).CopyTo(aEL1501X6, 128);
                    BitConverter.GetBytes(this.EL1501X6_ReactionDelay).CopyTo(aEL1501X6, 128 + 32);
                    BitConverter.GetBytes(this.EL1501X6_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aEL1501X6, 128 + 32 + 2);

                    Encoding.ASCII.GetBytes(this.EL1501X7_RiseMessage).CopyTo(aEL1501X7, 0);
                    Encoding.ASCII.GetBytes(this.EL1501X7_FallMessage).CopyTo(aEL1501X7, 64);
                    Encoding.ASCII.GetBytes(this.EL1501X7_Phone).CopyTo(aEL1501X7, 128);
                    BitConverter.GetBytes(this.EL1501X7_ReactionDelay).CopyTo(aEL1501X7, 128 + 32);
                    BitConverter.GetBytes(this.EL1501X7_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aEL1501X7, 128 + 32 + 2);

                    Encoding.ASCII.GetBytes(this.EL1501X8_RiseMessage).CopyTo(aEL1501X8, 0);
                    Encoding.ASCII.GetBytes(this.EL1501X8_FallMessage).CopyTo(aEL1501X8, 64);
                    Encoding.ASCII.GetBytes(this.EL1501X8_Phone).CopyTo(aEL1501X8, 128);
                    BitConverter.GetBytes(this.EL1501X8_ReactionDelay).CopyTo(aEL1501X8, 128 + 32);
                    BitConverter.GetBytes(this.EL1501X8_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aEL1501X8, 128 + 32 + 2);

                    // The SIM-change block takes the same layout and is the twelfth, last block of
                    // the group.
                    Encoding.ASCII.GetBytes(this.SIMCHANGED_RiseMessage).CopyTo(aSIMCard, 0);
                    Encoding.ASCII.GetBytes(this.SIMCHANGED_FallMessage).CopyTo(aSIMCard, 64);
                    Encoding.ASCII.GetBytes(this.SIMCHANGED_Phone).CopyTo(aSIMCard, 128);
                    BitConverter.GetBytes(this.SIMCHANGED_ReactionDelay).CopyTo(aSIMCard, 128 + 32);
                    BitConverter.GetBytes(this.SIMCHANGED_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aSIMCard, 128 + 32 + 2);


                    // Each query carries one RHR_SMS_NOTIFICATION_PARAMS parameter whose Size
                    // equals the whole block length, here 164. The second argument counts from 0
                    // to 11, one value per block in the order above, so it selects which block the
                    // device stores.
                    byte[] query = ConstructWrite1103Query(6, 0, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aGPIO1,
                        Size = (ushort)aGPIO1.Length} });
                    // Only this first send passes a fourth argument to ExecRequest; the later ones
                    // use the three-argument form. On failure the method returns false and no
                    // later block is sent.
                    if (!ExecRequest(query, 5, out result, 5)) return false;


                    // Index 1 takes the GPIO2 block, and index 2 below takes GPIO3.
                    query = ConstructWrite1103Query(6, 1, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aGPIO2,
                        Size = (ushort)aGPIO2.Length} });
                    if (!ExecRequest(query, 5, out result)) return false;

                    query = ConstructWrite1103Query(6, 2, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aGPIO3,
                        Size = (ushort)aGPIO3.Length} });
                    if (!ExecRequest(query, 5, out result)) return false;
                    // Inside the below-66416 branch this test holds only when fwVerIntRepr is
                    // exactly 66415. For lower values only the three GPIO blocks are sent.
                    if (fwVerIntRepr >= 66415)
                    {
                        // Indexes 3 to 10 map to EL1501X1 through EL1501X8, one send each, with
                        // the same stop-on-failure rule.
                        query = ConstructWrite1103Query(6, 3, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aEL1501X1,
                        Size = (ushort)aEL1501X1.Length} });
                        if (!ExecRequest(query, 5, out result)) return false;

                        query = ConstructWrite1103Query(6, 4, writekey,
                         new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aEL1501X2,
                        Size = (ushort)aEL1501X2.Length} });
                        if (!ExecRequest(query, 5, out result)) return false;

                        query = ConstructWrite1103Query(6, 5, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aEL1501X3,
                        Size = (ushort)aEL1501X3.Length} });
                        if (!ExecRequest(query, 5, out result)) return false;

                        query = ConstructWrite1103Query(6, 6, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aEL1501X4,
                        Size = (ushort)aEL1501X4.Length} });
                        if (!ExecRequest(query, 5, out result)) return false;

                        query = ConstructWrite1103Query(6, 7, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aEL1501X5,
                        Size = (ushort)aEL1501X5.Length} });
                        if (!ExecRequest(query, 5, out result)) return false;

                        query = ConstructWrite1103Query(6, 8, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aEL1501X6,
                        Size = (ushort)aEL1501X6.Length} });
                        if (!ExecRequest(query, 5, out result)) return false;

                        query = ConstructWrite1103Query(6, 9, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aEL1501X7,
                        Size = (ushort)aEL1501X7.Length} });
                        if (!ExecRequest(query, 5, out result)) return false;


                        query = ConstructWrite1103Query(6, 10, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aEL1501X8,
                        Size = (ushort)aEL1501X8.Length} });
                        if (!ExecRequest(query, 5, out result)) return false;

                        // Index 11 is the SIM-change block, the last send of the short layout.
                        query = ConstructWrite1103Query(6, 11, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aSIMCard,
                        Size = (ushort)aSIMCard.Length} });
                        if (!ExecRequest(query, 5, out result)) return false;
                    }
                }
                else
                {
                    // Long layout, 452 bytes: rise message at 0 to 63, fall message at 64 to 127,
                    // ten 32-byte phone slots at 128 to 447, reaction delay from 448, and the
                    // enable flag at 450 to 451.
                    byte[] aGPIO1 = new byte[452];
                    byte[] aGPIO2 = new byte[452];
                    byte[] aGPIO3 = new byte[452];
                    byte[] aEL1501X1 = new byte[452];
                    byte[] aEL1501X2 = new byte[452];
                    byte[] aEL1501X3 = new byte[452];
                    byte[] aEL1501X4 = new byte[452];
                    byte[] aEL1501X5 = new byte[452];
                    byte[] aEL1501X6 = new byte[452];
                    byte[] aEL1501X7 = new byte[452];
                    byte[] aEL1501X8 = new byte[452];
                    byte[] aSIMCard = new byte[452];

                    // The message slots keep the same offsets and 64-byte widths as in the short
                    // layout.
                    Encoding.ASCII.GetBytes(this.GPIO1_RiseMessage).CopyTo(aGPIO1, 0);
                    Encoding.ASCII.GetBytes(this.GPIO1_FallMessage).CopyTo(aGPIO1, 64);
                    // The phone property is a comma-separated list. Split keeps empty entries and
                    // spaces, and Take(10) drops every entry after the tenth. An empty string
                    // gives one empty entry, which writes nothing and leaves slot 0 all zeros.
                    var GPIO1_Phones = this.GPIO1_Phone.Split(',').Take(10).ToArray();
                    // Slot i starts at 128 + 32 * i. For "111,222", "111" goes to offset 128 and
                    // "222" to offset 160. A number longer than 32 bytes runs into the next slot,
                    // which may overwrite it.
                    for (int i = 0; i < GPIO1_Phones.Length; i++)
                    {
                        Encoding.ASCII.GetBytes(GPIO1_Phones[i]).CopyTo(aGPIO1, 128 + 32 * i);
                    }
                    // The offsets 128 + 32 * 10 = 448 and 450 sit just after the tenth phone slot.
                    // They stay fixed no matter how many phones were given.
                    BitConverter.GetBytes(this.GPIO1_ReactionDelay).CopyTo(aGPIO1, 128 + 32 * 10);
                    BitConverter.GetBytes(this.GPIO1_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aGPIO1, 128 + 32 * 10 + 2);

                    // GPIO2, GPIO3, the eight EL1501X inputs and the SIM change all repeat this
                    // phone-splitting pattern with their own properties.
                    Encoding.ASCII.GetBytes(this.GPIO2_RiseMessage).CopyTo(aGPIO2, 0);
                    Encoding.ASCII.GetBytes(this.GPIO2_FallMessage).CopyTo(aGPIO2, 64);
                    var GPIO2_Phones = this.GPIO2_Phone.Split(',').Take(10).ToArray();
                    for (int i = 0; i < GPIO2_Phones.Length; i++)
                    {
                        Encoding.ASCII.GetBytes(GPIO2_Phones[i]).CopyTo(aGPIO2, 128 + 32 * i);
                    }
                    BitConverter.GetBytes(this.GPIO2_ReactionDelay).CopyTo(aGPIO2, 128 + 32 * 10);
                    BitConverter.GetBytes(this.GPIO2_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aGPIO2, 128 + 32 * 10 + 2);

                    Encoding.ASCII.GetBytes(this.GPIO3_RiseMessage).CopyTo(aGPIO3, 0);
                    Encoding.ASCII.GetBytes(this.GPIO3_FallMessage).CopyTo(aGPIO3, 64);
                    var GPIO3_Phones = this.GPIO3_Phone.Split(',').Take(10).ToArray();
                    for (int i = 0; i < GPIO3_Phones.Length; i++)
                    {
                        Encoding.ASCII.GetBytes(GPIO3_Phones[i]).CopyTo(aGPIO3, 128 + 32 * i);
                    }
                    BitConverter.GetBytes(this.GPIO3_ReactionDelay).CopyTo(aGPIO3, 128 + 32 * 10);
                    BitConverter.GetBytes(this.GPIO3_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aGPIO3, 128 + 32 * 10 + 2);


                    Encoding.ASCII.GetBytes(this.EL1501X1_RiseMessage).CopyTo(aEL1501X1, 0);
                    Encoding.ASCII.GetBytes(this.EL1501X1_FallMessage).CopyTo(aEL1501X1, 64);
                    var EL1501X1_Phones = this.EL1501X1_Phone.Split(',').Take(10).ToArray();
                    for (int i = 0; i < EL1501X1_Phones.Length; i++)
                    {
                        Encoding.ASCII.GetBytes(EL1501X1_Phones[i]).CopyTo(aEL1501X1, 128 + 32 * i);
                    }
                    BitConverter.GetBytes(this.EL1501X1_ReactionDelay).CopyTo(aEL1501X1, 128 + 32 * 10);
                    BitConverter.GetBytes(this.EL1501X1_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aEL1501X1, 128 + 32 * 10 + 2);

                    Encoding.ASCII.GetBytes(this.EL1501X2_RiseMessage).CopyTo(aEL1501X2, 0);
                    Encoding.ASCII.GetBytes(this.EL1501X2_FallMessage).CopyTo(aEL1501X2, 64);
                    var EL1501X2_Phones = this.EL1501X2_Phone.Split(',').Take(10).ToArray();
                    for (int i = 0; i < EL1501X2_Phones.Length; i++)
                    {
                        Encoding.ASCII.GetBytes(EL1501X2_Phones[i]).CopyTo(aEL1501X2, 128 + 32 * i);
                    }
                    BitConverter.GetBytes(this.EL1501X2_ReactionDelay).CopyTo(aEL1501X2, 128 + 32 * 10);
                    BitConverter.GetBytes(this.EL1501X2_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aEL1501X2, 128 + 32 * 10 + 2);

                    Encoding.ASCII.GetBytes(this.EL1501X3_RiseMessage).CopyTo(aEL1501X3, 0);
                    Encoding.ASCII.GetBytes(this.EL1501X3_FallMessage).CopyTo(aEL1501X3, 64);
                    var EL1501X3_Phones = this.EL1501X3_Phone.Split(',').Take(10).ToArray();
                    for (int i = 0; i < EL1501X3_Phones.Length; i++)
                    {
                        Encoding.ASCII.GetBytes(EL1501X3_Phones[i]).CopyTo(aEL1501X3, 128 + 32 * i);
                    }
                    BitConverter.GetBytes(this.EL1501X3_ReactionDelay).CopyTo(aEL1501X3, 128 + 32 * 10);
                    BitConverter.GetBytes(this.EL1501X3_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aEL1501X3, 128 + 32 * 10 + 2);

                    Encoding.ASCII.GetBytes(this.EL1501X4_RiseMessage).CopyTo(aEL1501X4, 0);
                    Encoding.ASCII.GetBytes(this.EL1501X4_FallMessage).CopyTo(aEL1501X4, 64);
                    var EL1501X4_Phones = this.EL1501X4_Phone.Split(',').Take(10).ToArray();
                    for (int i = 0; i < EL1501X4_Phones.Length; i++)
                    {
                        Encoding.ASCII.GetBytes(EL1501X4_Phones[i]).CopyTo(aEL1501X4, 128 + 32 * i);
                    }
                    BitConverter.GetBytes(this.EL1501X4_ReactionDelay).CopyTo(aEL1501X4, 128 + 32 * 10);
                    BitConverter.GetBytes(this.EL1501X4_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aEL1501X4, 128 + 32 * 10 + 2);

                    Encoding.ASCII.GetBytes(this.EL1501X5_RiseMessage).CopyTo(aEL1501X5, 0);
                    Encoding.ASCII.GetBytes(this.EL1501X5_FallMessage).CopyTo(aEL1501X5, 64);
                    var EL1501X5_Phones = this.EL1501X5_Phone.Split(',').Take(10).ToArray();
                    for (int i = 0; i < EL1501X5_Phones.Length; i++)
                    {
                        Encoding.ASCII.GetBytes(EL1501X5_Phones[i]).CopyTo(aEL1501X5, 128 + 32 * i);
                    }
                    BitConverter.GetBytes(this.EL1501X5_ReactionDelay).CopyTo(aEL1501X5, 128 + 32 * 10);
                    BitConverter.GetBytes(this.EL1501X5_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aEL1501X5, 128 + 32 * 10 + 2);

                    Encoding.ASCII.GetBytes(this.EL1501X6_RiseMessage).CopyTo(aEL1501X6, 0);
                    Encoding.ASCII.GetBytes(this.EL1501X6_FallMessage).CopyTo(aEL1501X6, 64);
                    var EL1501X6_Phones = this.EL1501X6_Phone.Split(',').Take(10).ToArray();
                    for (int i = 0; i < EL1501X6_Phones.Length; i++)
                    {
                        Encoding.ASCII.GetBytes(EL1501X6_Phones[i]).CopyTo(aEL1501X6, 128 + 32 * i);
                    }
                    BitConverter.GetBytes(this.EL1501X6_ReactionDelay).CopyTo(aEL1501X6, 128 + 32 * 10);
                    BitConverter.GetBytes(this.EL1501X6_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aEL1501X6, 128 + 32 * 10 + 2);

                    Encoding.ASCII.GetBytes(this.EL1501X7_RiseMessage).CopyTo(aEL1501X7, 0);
                    Encoding.ASCII.GetBytes(this.EL1501X7_FallMessage).CopyTo(aEL1501X7, 64);
                    var EL1501X7_Phones = this.EL1501X7_Phone.Split(',').Take(10).ToArray();
                    for (int i = 0; i < EL1501X7_Phones.Length; i++)
                    {
                        Encoding.ASCII.GetBytes(EL1501X7_Phones[i]).CopyTo(aEL1501X7, 128 + 32 * i);
                    }
                    BitConverter.GetBytes(this.EL1501X7_ReactionDelay).CopyTo(aEL1501X7, 128 + 32 * 10);
                    BitConverter.GetBytes(this.EL1501X7_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aEL1501X7, 128 + 32 * 10 + 2);

                    Encoding.ASCII.GetBytes(this.EL1501X8_RiseMessage).CopyTo(aEL1501X8, 0);
                    Encoding.ASCII.GetBytes(this.EL1501X8_FallMessage).CopyTo(aEL1501X8, 64);
                    var EL1501X8_Phones = this.EL1501X8_Phone.Split(',').Take(10).ToArray();
                    for (int i = 0; i < EL1501X8_Phones.Length; i++)
                    {
                        Encoding.ASCII.GetBytes(EL1501X8_Phones[i]).CopyTo(aEL1501X8, 128 + 32 * i);
                    }
                    BitConverter.GetBytes(this.EL1501X8_ReactionDelay).CopyTo(aEL1501X8, 128 + 32 * 10);
                    BitConverter.GetBytes(this.EL1501X8_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aEL1501X8, 128 + 32 * 10 + 2);


                    // The SIM-change block is built the same way and sent last, at index 11.
                    Encoding.ASCII.GetBytes(this.SIMCHANGED_RiseMessage).CopyTo(aSIMCard, 0);
                    Encoding.ASCII.GetBytes(this.SIMCHANGED_FallMessage).CopyTo(aSIMCard, 64);
                    var SIMCHANGED_Phones = this.SIMCHANGED_Phone.Split(',').Take(10).ToArray();
                    for (int i = 0; i < SIMCHANGED_Phones.Length; i++)
                    {
                        Encoding.ASCII.GetBytes(SIMCHANGED_Phones[i]).CopyTo(aSIMCard, 128 + 32 * i);
                    }
                    BitConverter.GetBytes(this.SIMCHANGED_ReactionDelay).CopyTo(aSIMCard, 128 + 32 * 10);
                    BitConverter.GetBytes(this.SIMCHANGED_SMS_ENABLED ? (ushort)1 : (ushort)0).CopyTo(aSIMCard, 128 + 32 * 10 + 2);



                    // The long layout goes through ConstructWrite1103QueryX7 with 7 as its first
                    // argument, where the short layout uses ConstructWrite1103Query with 6. All
                    // twelve blocks are sent here; there is no inner firmware check.
                    byte[] query = ConstructWrite1103QueryX7(7, 0, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aGPIO1,
                        Size = (ushort)aGPIO1.Length} });
                    // As in the short layout, only the first send passes the extra fourth argument
                    // to ExecRequest.
                    if (!ExecRequest(query, 5, out result, 5)) return false;


                    // Index 1 is GPIO2 and index 2 is GPIO3. Each send must succeed before the
                    // next one is built into a query.
                    query = ConstructWrite1103QueryX7(7, 1, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aGPIO2,
                        Size = (ushort)aGPIO2.Length} });
                    if (!ExecRequest(query, 5, out result)) return false;

                    query = ConstructWrite1103QueryX7(7, 2, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aGPIO3,
                        Size = (ushort)aGPIO3.Length} });
                    if (!ExecRequest(query, 5, out result)) return false;

                    // Indexes 3 to 10 carry EL1501X1 to EL1501X8 in order.
                    query = ConstructWrite1103QueryX7(7, 3, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aEL1501X1,
                        Size = (ushort)aEL1501X1.Length} });
                    if (!ExecRequest(query, 5, out result)) return false;

                    query = ConstructWrite1103QueryX7(7, 4, writekey,
                     new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aEL1501X2,
                        Size = (ushort)aEL1501X2.Length} });
                    if (!ExecRequest(query, 5, out result)) return false;

                    query = ConstructWrite1103QueryX7(7, 5, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aEL1501X3,
                        Size = (ushort)aEL1501X3.Length} });
                    if (!ExecRequest(query, 5, out result)) return false;

                    query = ConstructWrite1103QueryX7(7, 6, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aEL1501X4,
                        Size = (ushort)aEL1501X4.Length} });
                    if (!ExecRequest(query, 5, out result)) return false;

                    query = ConstructWrite1103QueryX7(7, 7, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aEL1501X5,
                        Size = (ushort)aEL1501X5.Length} });
                    if (!ExecRequest(query, 5, out result)) return false;

                    query = ConstructWrite1103QueryX7(7, 8, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aEL1501X6,
                        Size = (ushort)aEL1501X6.Length} });
                    if (!ExecRequest(query, 5, out result)) return false;

                    query = ConstructWrite1103QueryX7(7, 9, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aEL1501X7,
                        Size = (ushort)aEL1501X7.Length} });
                    if (!ExecRequest(query, 5, out result)) return false;


                    query = ConstructWrite1103QueryX7(7, 10, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aEL1501X8,
                        Size = (ushort)aEL1501X8.Length} });
                    if (!ExecRequest(query, 5, out result)) return false;

                    // Index 11, the SIM-change block, closes the SMS group.
                    query = ConstructWrite1103QueryX7(7, 11, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                        Parameter = RHR_TYPE.RHR_SMS_NOTIFICATION_PARAMS,
                        Value = aSIMCard,
                        Size = (ushort)aSIMCard.Length} });
                    if (!ExecRequest(query, 5, out result)) return false;


                }

            }
            // The network group writes the access-point credentials in every case. It writes the
            // SMS centre number and the GPRS settings only when fwVerIntRepr clears the thresholds
            // below.
            if (level == ReadLevel.ReadNetworkParameters)
            {
                // The SMS centre number is NUL-padded to 20 bytes. It is encoded even when the
                // firmware check later skips sending it, so a number over 20 bytes throws either
                // way.
                var SMSCenter = new byte[20];

                Encoding.ASCII.GetBytes(SMSCenterNumber).CopyTo(SMSCenter, 0);

                // Below 66404 the auth block is 66 bytes: APN at 0 to 24, login at 25 to 44,
                // password at 45 to 64, and a flag byte at 65.
                if (fwVerIntRepr < 66404)
                {
                    var ap = new byte[66];
                    // Shift binds tighter than XOR, so this computes AutoDetectNetworkSettings ^
                    // (PreferedSim << 7). With both set to 1 the byte is 1 ^ 128 = 129 (0x81), and
                    // the cast keeps only the low 8 bits.
                    ap[65] = (byte)(AutoDetectNetworkSettings ^ this.PreferedSim << 7);
                    // The flag byte is set before the strings are copied. A password that reaches
                    // offset 65 (more than 20 bytes) would therefore replace the flag byte, and a
                    // longer APN or login runs into the next slot.
                    Encoding.ASCII.GetBytes(this.APN).CopyTo(ap, 0);
                    Encoding.ASCII.GetBytes(this.Login).CopyTo(ap, 25);
                    Encoding.ASCII.GetBytes(this.Password).CopyTo(ap, 45);
                    // The auth block goes out as a single RHR_AuthParams parameter at index 0, and
                    // a failed send ends the call.
                    byte[] query = ConstructWrite1103Query(6, 0, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                       Parameter = RHR_TYPE.RHR_AuthParams,
                       Value = ap,
                       Size = (ushort)ap.Length} });
                    if (!ExecRequest(query, 5, out result)) return false;
                }
                else
                {
                    // From 66404 on, the auth block is 152 bytes: APN at 0 to 50, login at 51 to
                    // 100, password at 101 to 150, and the flag byte at 151.
                    var ap = new byte[152];
                    // The flag byte has the same bit arrangement as in the short block, only at
                    // the last offset of the larger buffer.
                    ap[151] = (byte)(AutoDetectNetworkSettings ^ this.PreferedSim << 7);
                    Encoding.ASCII.GetBytes(this.APN).CopyTo(ap, 0);
                    Encoding.ASCII.GetBytes(this.Login).CopyTo(ap, 51);
                    Encoding.ASCII.GetBytes(this.Password).CopyTo(ap, 101);
                    byte[] query = ConstructWrite1103Query(6, 0, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                       Parameter = RHR_TYPE.RHR_AuthParams,
                       Value = ap,
                       Size = (ushort)ap.Length} });
                    if (!ExecRequest(query, 5, out result)) return false;
                }

                // The SMS centre number is sent only when fwVerIntRepr is at least 0x10011. This
                // check is independent of the auth-block layout choice above.
                if (fwVerIntRepr >= 0x10011)
                {
                    byte[] query = ConstructWrite1103Query(6, 0, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                    Parameter = RHR_TYPE.RHR_SMSCenterNumber,
                    Value = SMSCenter,
                    Size = (ushort)SMSCenter.Length }});
                    if (!ExecRequest(query, 5, out result)) return false;
                }

                // From 0x10018 on, a 2-byte parameter follows: the GPRS class byte, then the
                // EDGE-enabled byte, in that order.
                if (fwVerIntRepr >= 0x10018)
                {
                    byte[] query = ConstructWrite1103Query(6, 0, writekey,
                        new WriteParamStruct[] { new WriteParamStruct() {
                            Parameter = RHR_TYPE.RHR_GPRSClass,
                            Value = new byte[] { this.GPRSClass, this.EdgeEnabled },
                            Size = 2 }});
                    if (!ExecRequest(query, 5, out result)) return false;
                }

            }

            // Socket 1 sends all of its settings in one query of eight parameters at index 0, with
            // the address list packed in the RHR_ConnectionStructs parameter.
            if (level == ReadLevel.ReadSocket1)
            {
                List<byte> pl = new List<byte>();
                // Entries in addressList are separated by tabs or spaces, and runs of separators
                // produce no empty entries. Each entry must read "host:port".
                var adList = addressList.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The number of entries read is 8 when fwVerIntRepr is at least 65564, otherwise
                // 3. Fewer entries than that raise IndexOutOfRangeException, and any extra entries
                // are ignored.
                for (int i = 0; i < (fwVerIntRepr >= 65564 ? 8 : 3); i++)
                {
                    // The text before the first colon is the host, the text after it is the port.
                    // An entry with no colon throws. A port that is not a number, or above 65535,
                    // makes ushort.Parse throw.
                    var ipAd = adList[i].Split(':')[0];
                    var portAd = ushort.Parse(adList[i].Split(':')[1]);
                    // The encoded entries are appended in order, so the device receives them in
                    // the same order as addressList.
                    pl.AddRange(ConstructAddress(ipAd, portAd));
                }
                // The socket 1 query takes writekey through this local, the same value the other
                // groups pass directly.
                var uid = writekey;


                // Below 66419 the list is cut to its first 255 bytes. The cut counts bytes, not
                // entries, so the last address can be left partial.
                if (pl.Count > 255 && fwVerIntRepr < 66419)
                {
                    pl = pl.Take(255).ToList();
                }



                // The custom ID always goes out as exactly 16 bytes. A shorter ID is zero-padded,
                // a null one leaves 16 zeros, and one longer than 16 bytes makes CopyTo throw.
                var cid = new byte[16];
                if (this.Socket1CustomID != null) this.Socket1CustomID.CopyTo(cid, 0);

                // The parameters are listed in this order: mode, enabled, scheduler mask (Size 4),
                // UART timeout (Size 2), three transparent bytes (baud, frame parameters,
                // interface), address list, identification parameters and the 16-byte ID.
                var query = ConstructWrite1103Query(6, 0, uid, new WriteParamStruct[] {
                        new WriteParamStruct() {
                            Parameter = RHR_TYPE.RHR_Mode,
                            Value = new byte[] { this.Socket1Protocol },
                            Size = 1
                        },
                          new WriteParamStruct() {
                              Parameter = RHR_TYPE.RHR_ConnectionEnabled,
                            Value = new byte[] { this.Socket1Enabled },
                            Size = 1
                        },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_ShedulerParams,
                            Value=BitConverter.GetBytes(this.Socket1SchedulerMask),
                            Size=4},
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_USARTTimeout,
                            Value=BitConverter.GetBytes(this.Socket1UARTTimeout),
                            Size=2
                        },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_TransparentParams,
                            Value=new byte[]{ this.Socket1Baud, this.Socket1FrameParameters, this.Socket1Interface},
                            Size=3
                        },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_ConnectionStructs,
                            Value=pl.ToArray(),
                            Size=(ushort)pl.Count
                        },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_Identification,
                            Value=(Socket1IdentificationParameters)??new byte[]{},
                            Size=(byte)(Socket1IdentificationParameters?.Length??0),
                            },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_IdentificationString,
                            Value=cid,
                            Size=(byte)cid.Length
                        }
                });

                // All eight socket 1 parameters travel in this one send, and failure returns
                // false.
                if (!ExecRequest(query, 5, out result)) return false;
            }
            // Socket 2 repeats the socket 1 procedure with its own properties and sends to index
            // 1.
            if (level == ReadLevel.ReadSocket2)
            {
                List<byte> pl = new List<byte>();
                var adList = addressList.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The same rule applies: 8 or 3 entries, chosen by fwVerIntRepr, each parsed as
                // host:port.
                for (int i = 0; i < (fwVerIntRepr >= 65564 ? 8 : 3); i++)
                {

                    var ipAd = adList[i].Split(':')[0];
                    var portAd = ushort.Parse(adList[i].Split(':')[1]);
                    // Each parsed entry, and the scheduler mask in hex below, is echoed to the
                    // console as it is built.
                    Console.WriteLine($"{ipAd}:{portAd}");
                    pl.AddRange(ConstructAddress(ipAd, portAd));
                }

                // The same 255-byte cut applies below 66419.
                if (pl.Count > 255 && fwVerIntRepr < 66419)
                {
                    pl = pl.Take(255).ToList();
                }

                Console.WriteLine($"Sh mask: {Socket2SchedulerMask:X}");

                // The ID is padded to 16 bytes as for socket 1, from Socket2CustomID.
                var cid = new byte[16];
                if (this.Socket2CustomID != null) this.Socket2CustomID.CopyTo(cid, 0);

                // The parameter list and its order match socket 1. A null
                // Socket2IdentificationParameters is sent as an empty value with Size 0, and the
                // (byte) cast wraps any length above 255.
                var query = ConstructWrite1103Query(6, 1, writekey, new WriteParamStruct[] {
                        new WriteParamStruct() {
                            Parameter = RHR_TYPE.RHR_Mode,
                            Value = new byte[] { this.Socket2Protocol },
                            Size = 1
                        },
                          new WriteParamStruct() {
                              Parameter = RHR_TYPE.RHR_ConnectionEnabled,
                            Value = new byte[] { this.Socket2Enabled },
                            Size = 1
                        },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_ShedulerParams,
                            Value=BitConverter.GetBytes(this.Socket2SchedulerMask),
                            Size=4},
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_USARTTimeout,
                            Value=BitConverter.GetBytes(this.Socket2UARTTimeout),
                            Size=2
                        },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_TransparentParams,
                            Value=new byte[]{ this.Socket2Baud, this.Socket2FrameParameters, this.Socket2Interface},
                            Size=3
                        },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_ConnectionStructs,
                            Value=pl.ToArray(),
                            Size=(ushort)pl.Count
                        },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_Identification,
                            Value=(Socket2IdentificationParameters)??new byte[]{},
                                Size=(byte)(Socket2IdentificationParameters?.Length??0)
                            },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_IdentificationString,
                            Value=cid,
                            Size=(byte)cid.Length
                        }
                });

                if (!ExecRequest(query, 5, out result)) return false;
            }
            // Socket 3 is the third copy of the socket procedure, written to index 2.
            if (level == ReadLevel.ReadSocket3)
            {
                List<byte> pl = new List<byte>();
                var adList = addressList.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Entry count, parsing and exceptions are as for sockets 1 and 2.
                for (int i = 0; i < (fwVerIntRepr >= 65564 ? 8 : 3); i++)
                {

                    var ipAd = adList[i].Split(':')[0];
                    var portAd = ushort.Parse(adList[i].Split(':')[1]);
                    pl.AddRange(ConstructAddress(ipAd, portAd));
                }

                // The 255-byte limit applies below 66419.
                if (pl.Count > 255 && fwVerIntRepr < 66419)
                {
                    pl = pl.Take(255).ToList();
                }


                // Socket3CustomID is padded or zeroed to 16 bytes here as well.
                var cid = new byte[16];
                if (this.Socket3CustomID != null) this.Socket3CustomID.CopyTo(cid, 0);

                // This query holds the same eight parameters as the other sockets, with socket 3
                // values and index 2.
                var query = ConstructWrite1103Query(6, 2, writekey, new WriteParamStruct[] {
                        new WriteParamStruct() {
                            Parameter = RHR_TYPE.RHR_Mode,
                            Value = new byte[] { this.Socket3Protocol },
                            Size = 1
                        },
                          new WriteParamStruct() {
                            Parameter = RHR_TYPE.RHR_ConnectionEnabled,
                            Value = new byte[] { this.Socket3Enabled },
                            Size = 1
                        },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_ShedulerParams,
                            Value=BitConverter.GetBytes(this.Socket3SchedulerMask),
                            Size=4},
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_USARTTimeout,
                            Value=BitConverter.GetBytes(this.Socket3UARTTimeout),
                            Size=2
                        },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_TransparentParams,
                            Value=new byte[]{ this.Socket3Baud, this.Socket3FrameParameters, this.Socket3Interface},
                            Size=3
                        },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_ConnectionStructs,
                            Value=pl.ToArray(),
                            Size=(ushort)pl.Count
                        },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_Identification,
                            Value=(Socket3IdentificationParameters)??new byte[]{},
                                Size=(byte)(Socket3IdentificationParameters?.Length??0)
                            },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_IdentificationString,
                            Value=cid,
                            Size=(byte)cid.Length
                        }
                });

                if (!ExecRequest(query, 5, out result)) return false;
            }

            // Relay settings are written only when fwVerIntRepr is at least 0x1032E. Below that
            // this level sends nothing and the call returns true.
            if ((level == ReadLevel.ReadSplitterCFG) && (fwVerIntRepr >= 0x1032E))
            {
                // The relay values are packed big-endian, unlike the BitConverter fields elsewhere
                // in this method, which follow machine byte order.
                List<byte> wrBuf = new List<byte>();
                // Two big-endian 16-bit registers, as Modbus stores them: the relay mode, then the
                // relay timeout.
                wrBuf.XFAddUInt16(this.RelayMode, Endianness.Big);
                wrBuf.XFAddUInt16(this.RelayTimeout, Endianness.Big);
                // With two registers the buffer is 4 bytes, so the register count is 4 / 2 = 2.
                var paramBuf = wrBuf.ToArray();
                // This builds a Modbus preset-multiple-registers request to unit 1 that starts at
                // register 22. The data is preceded by the byte count (4) that this function code
                // expects before the register data.
                byte[] cmdBuf = new ModbusRTUPacketStruct(1, ModbusFunction.PRESET_MULTIPLE_REGISTERS, 22, (ushort)(paramBuf.Length / 2),
                    new byte[] { (byte)(paramBuf.Length) }.Concat(paramBuf).ToArray()).ToArray();
                // The Modbus frame is wrapped by ConstructTransparentQuery instead of being sent
                // as an 1103-style parameter.
                byte[] query = ConstructTransparentQuery(2, 10, 3, cmdBuf).ToArray();

                // The outcome of this send does not stop the method, so the activity-time write
                // below runs even if the relay write failed.
                ExecRequest(query, 13, out result);

                // USARTTimeout goes out as RHR_InterfaceActivityTime with Size 4. Only a failure
                // of this send returns false for the relay group.
                query = ConstructWrite1103Query(6, 0, writekey,
                       new WriteParamStruct[] { new WriteParamStruct() {
                           Parameter = RHR_TYPE.RHR_InterfaceActivityTime,
                           Value = BitConverter.GetBytes(this.USARTTimeout),
                           Size = 4} });
                if (!ExecRequest(query, 5, out result)) return false;

            }


            // The event server is written only when fwVerIntRepr is at least 0x1002E. Below that
            // this level sends nothing and returns true.
            if (level == ReadLevel.ReadEventServer)
            {
                if (fwVerIntRepr >= 0x1002E)
                {
                    List<byte> pl = new List<byte>();
                    var adList = addressList.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // It reads the same 8-or-3 host:port entries from addressList as the socket
                    // groups, with the same exceptions on short or malformed input.
                    for (int i = 0; i < (fwVerIntRepr >= 65564 ? 8 : 3); i++)
                    {

                        var ipAd = adList[i].Split(':')[0];
                        var portAd = ushort.Parse(adList[i].Split(':')[1]);
                        pl.AddRange(ConstructAddress(ipAd, portAd));
                    }

                    // The 255-byte limit applies below 66419.
                    if (pl.Count > 255 && fwVerIntRepr < 66419)
                    {
                        pl = pl.Take(255).ToList();
                    }

                    // Index 5 carries four parameters: enabled, scheduler mask, address list, and
                    // mode last. It sends no UART, transparent or identification settings.
                    var query = ConstructWrite1103Query(6, 5, writekey, new WriteParamStruct[] {
                     new WriteParamStruct() {
                              Parameter = RHR_TYPE.RHR_ConnectionEnabled,
                            Value = new byte[] { this.SocketEventEnabled },
                            Size = 1
                        },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_ShedulerParams,
                            Value=BitConverter.GetBytes(this.SocketEventSchedulerMask),
                            Size=4},
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_ConnectionStructs,
                            Value=pl.ToArray(),
                            Size=(ushort)pl.Count
                        },
                          new WriteParamStruct() {
                            Parameter = RHR_TYPE.RHR_Mode,
                            Value = new byte[] { this.SocketEventProtocol },
                            Size = 1
                        }
                    });
                    // A failed send returns false.
                    if (!ExecRequest(query, 5, out result)) return false;
                }
            }

            //Server 1
            if (level == ReadLevel.ReadServer)
            {
                // Server 1 needs fwVerIntRepr at least 0x1002D. Only the first entry of
                // addressList is read, so an empty addressList throws.
                if (fwVerIntRepr >= 0x1002D)
                {
                    List<byte> pl = new List<byte>();
                    var adList = addressList.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // This loop runs once and takes just adList[0]. Any further entries are
                    // ignored.
                    for (int i = 0; i < 1; i++)
                    {

                        var ipAd = adList[i].Split(':')[0];
                        var portAd = ushort.Parse(adList[i].Split(':')[1]);
                        pl.AddRange(ConstructAddress(ipAd, portAd));
                    }
                    pl.AddRange(ConstructAddress("0.0.0.0", 0));
                    pl.AddRange(ConstructAddress("0.0.0.0", 0));
                    pl.AddRange(ConstructAddress("0.0.0.0", 0));
                    pl.AddRange(ConstructAddress("0.0.0.0", 0));
                    pl.AddRange(ConstructAddress("0.0.0.0", 0));
                    pl.AddRange(ConstructAddress("0.0.0.0", 0));

                    // The 255-byte cut applies below 66419, as for the other address lists.
                    if (pl.Count > 255 && fwVerIntRepr < 66419)
                    {
                        pl = pl.Take(255).ToList();
                    }

                    var cid = new byte[16];
                    if (this.Socket3CustomID != null) this.Socket3CustomID.CopyTo(cid, 0);

                    // Server 1 goes to index 3 with enabled, UART timeout (Size 2), the three
                    // transparent bytes and the seven-entry address list.
                    var query = ConstructWrite1103Query(6, 3, writekey, new WriteParamStruct[] {
                          new WriteParamStruct() {
                              Parameter = RHR_TYPE.RHR_ConnectionEnabled,
                            Value = new byte[] { this.ServerEnabled },
                            Size = 1
                        },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_USARTTimeout,
                            Value=BitConverter.GetBytes(this.ServerUARTTimeout),
                            Size=2
                        },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_TransparentParams,
                            Value=new byte[]{ this.ServerBaud, this.ServerFrameParameters, this.ServerInterface},
                            Size=3
                        },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_ConnectionStructs,
                            Value=pl.ToArray(),
                            Size=(ushort)pl.Count
                        }
                    });

                    // A failed send returns false.
                    if (!ExecRequest(query, 5, out result)) return false;
                }
            }
            //server 2
            if (level == ReadLevel.ReadServer2)
            {
                // Server 2 follows the same firmware test and procedure, using the properties with
                // the 2 suffix.
                if (fwVerIntRepr >= 0x1002D)
                {
                    List<byte> pl = new List<byte>();
                    // Only the first host:port entry is used, as for server 1.
                    var adList = addressList.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < 1; i++)
                    {

                        var ipAd = adList[i].Split(':')[0];
                        var portAd = ushort.Parse(adList[i].Split(':')[1]);
                        pl.AddRange(ConstructAddress(ipAd, portAd));
                    }
                    // The same six zero entries pad the list to seven.
                    pl.AddRange(ConstructAddress("0.0.0.0", 0));
                    pl.AddRange(ConstructAddress("0.0.0.0", 0));
                    pl.AddRange(ConstructAddress("0.0.0.0", 0));
                    pl.AddRange(ConstructAddress("0.0.0.0", 0));
                    pl.AddRange(ConstructAddress("0.0.0.0", 0));
                    pl.AddRange(ConstructAddress("0.0.0.0", 0));

                    // The same 255-byte limit applies below 66419.
                    if (pl.Count > 255 && fwVerIntRepr < 66419)
                    {
                        pl = pl.Take(255).ToList();
                    }

                    // Server 2 goes to index 4, with the same four parameters in the same order as
                    // server 1.
                    var query = ConstructWrite1103Query(6, 4, writekey, new WriteParamStruct[] {
                          new WriteParamStruct() {
                              Parameter = RHR_TYPE.RHR_ConnectionEnabled,
                            Value = new byte[] { this.ServerEnabled2 },
                            Size = 1
                        },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_USARTTimeout,
                            Value=BitConverter.GetBytes(this.ServerUARTTimeout2),
                            Size=2
                        },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_TransparentParams,
                            Value=new byte[]{ this.ServerBaud2, this.ServerFrameParameters2, this.ServerInterface2},
                            Size=3
                        },
                        new WriteParamStruct(){
                            Parameter=RHR_TYPE.RHR_ConnectionStructs,
                            Value=pl.ToArray(),
                            Size=(ushort)pl.Count
                        }
                    });

                    // A failed send returns false.
                    if (!ExecRequest(query, 5, out result)) return false;
                }
            }

            // The method reaches here after every attempted send for the level succeeded. It also
            // reaches here when the level matched no block, or when the firmware checks skipped
            // it.
            return true;
        }
    }
}
