/*
 * Builds Modbus RTU request frames. A ModbusRTUPacketStruct is filled through one of its
 * constructors, and ToArray then lays out its fields in a fixed order: address, function code,
 * optional register, optional register count, optional data, and finally a two-byte CRC from
 * CRC.XFCRC_IBM computed over everything before it. The nested enums list the transmission modes
 * and the function codes that some constructors cast to a byte.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace PeltaDor
{
    public class Modbus
    {
        #region Modbus ConnexType

        /// <summary>
        /// Names the two Modbus transmission modes, and each Description attribute holds the
        /// display text for its mode.
        /// </summary>
        public enum ModbusType
        {
            [Description("ASCII")]
            ASCII = 0,

            [Description("RTU")]
            RTU = 1,
            
        }

        /// <summary>
        /// Its state is private and set only by the constructors, so a packet cannot be altered
        /// after creation, and ToArray is the only member here that reads it.
        /// </summary>
        public class ModbusRTUPacketStruct
        {
            private Byte Address { get; set; }
            private Byte Function { get; set; }
            private Byte[] Data { get; set; }
            /// <summary>
            /// Nullable so that ToArray can tell an absent register from register 0. Constructors
            /// that take no register leave it null, and no bytes are written for it.
            /// </summary>
            private UInt16? Register { get; set; }
            private UInt16? RegisterCount { get; set; }
            /// <summary>
            /// Controls the byte order of Register and RegisterCount only, while Data bytes are
            /// appended exactly as given.
            /// </summary>
            private Enums.Endianness Endianness { get; set; }

            /// <summary>
            /// The overloads come in two sets. Those taking ModbusFunction cast it to its byte
            /// code, and those taking a raw Byte also accept codes the enum does not list.
            /// </summary>
            public ModbusRTUPacketStruct(Byte address, ModbusFunction function, Enums.Endianness endianness = Enums.Endianness.Big)
            {
                Address = address;
                Function = (byte)function;
                Endianness = endianness;
            }

            public ModbusRTUPacketStruct(Byte address, ModbusFunction function, Byte[] data,
                Enums.Endianness endianness = Enums.Endianness.Big)
            {
                Address = address;
                Function = (byte)function;
                Data = data;
                Endianness = endianness;
            }

            public ModbusRTUPacketStruct(Byte address, ModbusFunction function, UInt16 register,
                Byte[] data, Enums.Endianness endianness = Enums.Endianness.Big)
            {
                Address = address;
                Function = (byte)function;
                Data = data;
                Endianness = endianness;
                Register = register;
            }

            public ModbusRTUPacketStruct(Byte address, ModbusFunction function, UInt16 register,
                UInt16 registerCount, Byte[] data, Enums.Endianness endianness = Enums.Endianness.Big)
            {
                Address = address;
                Function = (byte)function;
                Data = data;
                Endianness = endianness;
                Register = register;
                RegisterCount = registerCount;
            }

            public ModbusRTUPacketStruct(Byte address, ModbusFunction function, UInt16 register,
                UInt16 registerCount, Enums.Endianness endianness = Enums.Endianness.Big)
            {
                Address = address;
                Function = (byte)function;
                Endianness = endianness;
                Register = register;
                RegisterCount = registerCount;
            }

            public ModbusRTUPacketStruct(Byte address, Byte function, Enums.Endianness endianness = Enums.Endianness.Big)
            {
                Address = address;
                Function = function;
                Endianness = endianness;
            }

            public ModbusRTUPacketStruct(Byte address, Byte function, Byte[] data,
                Enums.Endianness endianness = Enums.Endianness.Big)
            {
                Address = address;
                Function = function;
                Data = data;
                Endianness = endianness;
            }

            public ModbusRTUPacketStruct(Byte address, Byte function, UInt16 register,
                Byte[] data, Enums.Endianness endianness = Enums.Endianness.Big)
            {
                Address = address;
                Function = function;
                Data = data;
                Endianness = endianness;
                Register = register;
            }

            public ModbusRTUPacketStruct(Byte address, Byte function, UInt16 register,
                UInt16 registerCount, Byte[] data, Enums.Endianness endianness = Enums.Endianness.Big)
            {
                Address = address;
                Function = function;
                Data = data;
                Endianness = endianness;
                Register = register;
                RegisterCount = registerCount;
            }

            public ModbusRTUPacketStruct(Byte address, Byte function, UInt16 register,
                UInt16 registerCount, Enums.Endianness endianness = Enums.Endianness.Big)
            {
                Address = address;
                Function = function;
                Endianness = endianness;
                Register = register;
                RegisterCount = registerCount;
            }

            /// <summary>
            /// Convert the modbusRTUPacketStruct to array
            /// </summary>
            /// <returns>An array of bytes</returns>
            public Byte[] ToArray()
            {
                // Example: address 1, READ_HOLDING_REGISTERS, register 0 and count 10 with Big
                // give 01 03 00 00 00 0A, followed by the two CRC bytes.
                List<Byte> buffer = new List<byte>
                                        {
                                            Address,
                                            Function,
                                        };
                if (Register != null)
                {
                    // Modbus sends registers high byte first, which the default Big flag gives.
                    buffer.XFAddUInt16(Register.Value, Endianness);
                }
                if (RegisterCount != null)
                {
                    buffer.XFAddUInt16(RegisterCount.Value, Endianness);
                }
                // Nothing is inserted between the count and Data, so any byte-count field a
                // function needs must already be the first byte of Data.
                if (Data != null)
                    buffer.AddRange(Data);

                // The CRC covers every byte added so far, so this must stay the last step.
                // XFCRC_IBM returns the low byte first, the order Modbus RTU expects.
                buffer.AddRange(CRC.XFCRC_IBM(buffer, 0, buffer.Count));
                return buffer.ToArray();
            }

        }
        #endregion

        #region Modbus FunctionCodes

        /// <summary>
        /// Описывает Modbus функции
        /// </summary>
        public enum ModbusFunction
        {
            /// <summary>
            /// Each value is the function code that goes on the wire, cast to a byte by the
            /// constructors that take this enum.
            /// </summary>
            [Description("Read Coil")]
            READ_COIL_STATUS = 1,

            [Description("Read Input Status")]
            READ_INPUT_STATUS = 2,

            [Description("Read Holding Registers")]
            READ_HOLDING_REGISTERS = 3,

            [Description("Read Input Registers")]
            READ_INPUT_REGISTERS = 4,

            [Description("Force Single Coil")]
            FORCE_SINGLE_COIL = 5,

            [Description("Force Single Register")]
            FORCE_SINGLE_REGISTER = 6,

            /// <summary>
            /// These hexadecimal codes are 15, 16 and 17 in decimal.
            /// </summary>
            [Description("Force Multiple Coils")]
            FORCE_MULTIPLE_COILS = 0xF,

            [Description("Preset Multiple Registers")]
            PRESET_MULTIPLE_REGISTERS = 0x10,

            [Description("Report Slave ID")]
            REPORT_SLAVE_ID = 0x11,
        }
        #endregion

    }
}
