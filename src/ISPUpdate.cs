using System;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.IO;

namespace ExploreISP
{
    /// <summary>
    /// Handle 51 firmware update function 
    /// </summary>
    public class ISPUpdate
    {
        /// <summary>
        /// point to ISP_GUI
        /// </summary>
        public ISP_GUI p;

        /// <summary>
        /// Buffer to hold the data read from flash
        /// </summary>
        public byte[] ReadBuf;

        /// <summary>
        /// To repository the rollback firmware ( download from 51 chip ) buffer
        /// </summary>
        public byte[] RollbackFirmwareBuffer;

        /// <summary>
        /// Fail process
        /// </summary>
        /// <param name="ERROR_MESSAGE"></param>
        public void FAIL_PROCESS(string ERROR_MESSAGE)
        {
            // Restores the idle button state (actions enabled, Abort disabled) and closes the
            // port. Callers return right after.
            p.SetVerifyBn(true);
            p.SetStartBn(true);
            p.SetRollbackBn(true);              // Enable Rollback button
            p.SetRollbackBn_RX(true);
            p.SetAbortBn(false);

            p.SetStatusInfo(ERROR_MESSAGE);
            p.m_Port.ClosePort();
        }

        /// <summary>
        /// Main function
        /// </summary>
        public void Excute()
        {
            int i = 0;
            int Block_Num = 0;
            byte m_FlashAddr;
            byte ret;
            int RollbackFileLength = 0;

            // This field only accumulates the raw blocks read back. p.RollbackFirmwareBuffer
            // receives the name-prefixed result.
            RollbackFirmwareBuffer = new byte[512];
            ReadBuf = new byte[512];

            //Open COM port	
            try
            {
                if (p.m_Port.IsOpen())
                {
                    p.m_Port.ClosePort();
                }
            }
            catch
            {
                // If querying the port throws, its settings are restored from m_Port_Copy before
                // reopening.
                p.m_Port.SetSerialItem(p.m_Port_Copy);
            }

            if (!p.m_Port.OpenPort())
            {
                FAIL_PROCESS("Fail to open COM port!");
                return;
            }

            // m_Len is a whole number of 512-byte blocks: ISP_GUI pads the loaded image with 0xFF.
            Block_Num = (int)(p.m_Len / 512);

            p.SetProgressBarMaxNum(Block_Num);
            p.SetBarValue(0);

            if (!BootConnect())
            {
                FAIL_PROCESS("Boot connect failed!");
                return;
            }

            // Read current firmware
            if (p.ROLLBACK_Flag == false && p.PassRollbackModeFlag == false)
            {

                p.SetStatusInfo("Get rollback firmware...");

                // Reading stops at the first block that is all 0xFF. That block counts as the end
                // of the image and is not stored. At most 1000 blocks are read.
                for (i = 0; i < 1000; i++)
                {
                    if (p.AbortFlag)
                    {
                        FAIL_PROCESS("Stop update processing");
                        return;
                    }// to next file

                    // Each block is 512 (0x200) bytes, so the middle address byte advances by 2
                    // per block (block 3 gives 0x06). The byte cast keeps only the low 8 bits, so
                    // i = 128 gives 0x00 again.
                    m_FlashAddr = (byte)(i * 2);
                    // set addr 
                    if (!FlashAddr_Setting(0x84, m_FlashAddr, 0x00))
                    {
                        FAIL_PROCESS("Set addr failed!");
                        return;
                    }
                    // Fills the ReadBuf field with block i. Returns 0 on failure, 1 for a block
                    // holding data and 2 for an all-0xFF block.
                    ret = GetRollbackFirmware(i);

                    if (ret == 0)
                    {
                        // Read fail .. need process
                        FAIL_PROCESS("Ack error.");
                        return;
                    }
                    else if (ret == 2)
                    {
                        // rollback is done
                        string RollbackFirmware_Filename;
                        if (p.FirmwareFIleType == true)     // TX
                        {
                            RollbackFirmware_Filename = ISP_GUI.TX_FILE_HEAD;
                        }
                        else    //RX
                        {
                            RollbackFirmware_Filename = ISP_GUI.RX_FILE_HEAD;
                        }

                        // write filename to firmware
                        byte[] asciiBytes = Encoding.ASCII.GetBytes(RollbackFirmware_Filename);

                        // Both names are exactly 19 ASCII characters, so the header length matches
                        // the name. One 512-byte data block becomes a 531-byte rollback buffer.
                        p.RollbackFileLength = RollbackFileLength + 19;           // 19 is the filename length, each file save the filename at the head
                        p.GetRollbackIsDone = true;

                        p.RollbackFirmwareBuffer = new byte[p.RollbackFileLength];

                        // Combined the current firmware and the filename together
                        Array.Copy(asciiBytes, p.RollbackFirmwareBuffer, 19);
                        Array.Copy(RollbackFirmwareBuffer, 0, p.RollbackFirmwareBuffer, 19, RollbackFileLength);

                        break;
                    }
                    else
                    {
                        // The buffer always grows to exactly RollbackFileLength + 512, so after n
                        // data blocks it holds n * 512 bytes. The first pass keeps the 512-byte
                        // size allocated above.
                        Array.Resize(ref RollbackFirmwareBuffer, RollbackFileLength + 512);
                        Array.Copy(ReadBuf, 0, RollbackFirmwareBuffer, RollbackFileLength, 512);
                        RollbackFileLength = RollbackFileLength + 512;

                        p.SetStatusInfo("Get block " + (i + 1));
                    }
                }

                // Write the .bin file in the computer
                if (p.FirmwareFIleType == true)
                {
                    p.Rollback_FileName = "\\Rollback_TX.bin";
                }
                else
                {
                    p.Rollback_FileName = "\\Rollback_RX.bin";
                }

                // The file goes into the process's current directory. Rollback_FileName starts
                // with a backslash, so plain concatenation forms the path. FileMode.Create
                // overwrites an earlier backup of the same type.
                string str = Environment.CurrentDirectory + p.Rollback_FileName;
                using (FileStream fs = new FileStream(str, FileMode.Create))
                {
                    BinaryWriter bw = new BinaryWriter(fs);
                    bw.Write(p.RollbackFirmwareBuffer);
                    bw.Close();
                    fs.Close();
                }

                p.SetStatusInfo("Get rollback firmware succeed");
                Thread.Sleep(1000);

            }

            // Programming normal firmware   
            p.SetStatusInfo("Programming...");
            for (i = 0; i < Block_Num; i++)
            {
                if (p.AbortFlag)
                {
                    FAIL_PROCESS("Stop update processing");
                    return;
                }// to next file

                // Same address rule as the backup read: block i is sent as middle byte i * 2 with
                // low byte 0x00.
                m_FlashAddr = (byte)(i * 2);
                // set addr 
                if (!FlashAddr_Setting(0x84, m_FlashAddr, 0x00))
                {
                    FAIL_PROCESS("Set addr failed!");
                    return;
                }

                if (!Bank0_Write(i))
                {
                    try
                    {
                        // Probing the receive count tells a lost port (the call throws) apart from
                        // a device that rejected the block.
                        bool b = p.m_Port.GetReadBufferNum > 0;
                    }
                    catch
                    {
                        // something wrong
                        p.m_Port.ClearSerialItem();
                        MessageBox.Show("Loss of COM port connection");
                        FAIL_PROCESS("Loss of COM port connection");
                        // 2 marks a lost connection while programming. GetRollbackFirmware sets 1
                        // when the connection is lost during the backup read.
                        p.ErrorOccur_Index = 2;
                        return;
                    }

                    FAIL_PROCESS("Write flash failed!");
                    return;
                }

                // Shows progress before counting the block just written: with 64 blocks, block 31
                // shows 48%. The division only runs inside the loop, so Block_Num 0 never divides
                // by zero.
                p.SetStatusInfo("Programming " + (i * 100 / Block_Num) + "%...");
                p.SetBarValue(i);
            }

            p.SetStatusInfo("Programming 100%...");
            p.SetBarValue(Block_Num);

            p.SetVerifyBn(true);
            p.SetStartBn(true);
            p.SetRollbackBn(true);                  // Enable Rollback button
            p.SetRollbackBn_RX(true);
            p.SetStatusInfo("Upgrade succeed");
            p.m_Port.ClosePort();

        }

        /// <summary>
        /// Rollback firmware process
        /// </summary>
        public void Rollback() 
        {
            int i = 0;
            int Block_Num = 0;
            byte m_FlashAddr;

            // Open COM port	
            try
            {
                if (p.m_Port.IsOpen())
                {
                    p.m_Port.ClosePort();
                }
            }
            catch
            {
                p.m_Port.SetSerialItem(p.m_Port_Copy);
            }

            if (!p.m_Port.OpenPort())
            {
                FAIL_PROCESS("Fail to open COM port!");
                return;
            }

            // Writes p.m_pBuf_Analysis using p.m_Len, the same as Excute. The image to restore has
            // to be loaded there before this runs.
            Block_Num = (int)(p.m_Len / 512);

            p.SetProgressBarMaxNum(Block_Num);
            p.SetBarValue(0);

            if (!BootConnect())
            {
                FAIL_PROCESS("Boot connect failed!");
                return;
            }

            // ---------------------------------------------
            // Programming firmware   
            p.SetStatusInfo("Programming...");
            for (i = 0; i < Block_Num; i++)
            {
                if (p.AbortFlag)
                {
                    FAIL_PROCESS("Stop update processing");
                    return;
                }// to next file

                m_FlashAddr = (byte)(i * 2);
              
                // set addr 
                if (!FlashAddr_Setting(0x84, m_FlashAddr, 0x00))
                {
                    FAIL_PROCESS("Set addr failed!");
                    return;
                }
                

                if (!Bank0_Write(i))
                {
                    try
                    {
                        bool b = p.m_Port.GetReadBufferNum > 0;
                    }
                    catch
                    {
                        // something wrong
                        p.m_Port.ClearSerialItem();
                        MessageBox.Show("Loss of COM port connection");
                        FAIL_PROCESS("Write flash failed!");
                        return;
                    }

                    FAIL_PROCESS("Write flash failed!");
                    return;
                }

                p.SetStatusInfo("Programming " + (i * 100 / Block_Num) + "%...");
                p.SetBarValue(i);
            }
            p.SetStatusInfo("Programming 100%...");
            p.SetBarValue(Block_Num);

            p.SetVerifyBn(true);
            p.SetStartBn(true);
            p.SetRollbackBn(true);                  // Enable Rollback button
            p.SetRollbackBn_RX(true);
            p.SetStatusInfo("Rollback succeed");
            p.m_Port.ClosePort();
        }

        /// <summary>
        /// Verify function
        /// </summary>
        public void Verify()
        {
            int Block_Num = 0;
            if (p.m_Port.IsOpen())
            {
                p.m_Port.ClosePort();
            }

            if (!p.m_Port.OpenPort())
            {
                p.SetVerifyBn(true);
                p.SetStartBn(true);
                p.SetStatusInfo("Fail to open COM port!");
                p.m_Port.ClosePort();
                return;
            }

            ReadBuf = new byte[512];
            Block_Num = (int)(p.m_Len / 512);

            p.SetProgressBarMaxNum(Block_Num);
            p.SetBarValue(0);

            p.SetStatusInfo("Verifying...");

            if (!BootConnect())
            {
                p.SetVerifyBn(true);
                p.SetStartBn(true);
                p.SetStatusInfo("Boot connect failed!");
                p.m_Port.ClosePort();
                return;
            }
            byte m_FlashAddr;
            for (int i = 0; i < Block_Num; i++)
            {
                if (p.AbortFlag)
                {
                    p.SetVerifyBn(true);
                    p.SetStartBn(true);
                    p.SetStatusInfo("Stop Verifying");
                    p.m_Port.ClosePort();
                    return;
                }

                m_FlashAddr = (byte)(i * 2);

                if (!FlashAddr_Setting(0x84, m_FlashAddr, 0x00))
                {
                    p.SetVerifyBn(true);
                    p.SetStartBn(true);
                    p.SetStatusInfo("Set addr failed!");
                    p.m_Port.ClosePort();
                    return;
                }
                if (!Bank0_Read(i))
                {
                    p.SetVerifyBn(true);
                    p.SetStartBn(true);
                    p.SetStatusInfo("Verify block" + (i + 1) + " failed!");
                    p.m_Port.ClosePort();
                    return;
                }

                p.SetStatusInfo("Verifying " + (i * 100 / Block_Num) + "%...");
                p.SetBarValue(i);
            }
            p.SetStatusInfo("Verifying 100%...");
            p.SetBarValue(Block_Num);
            p.SetStartBn(true);
            p.SetVerifyBn(true);
            p.SetStatusInfo("Verify succeed");
            p.m_Port.ClosePort();
        }

        /// <summary>
        /// Handshake: 0x81 is sent up to 20 times until echoed, then 0x87 up to 10 times. After the
        /// 0x87 echo the device sends a 0x0B or 0x0C byte, then 12 version bytes.
        /// </summary>
        private bool BootConnect()
        {
            // This local buffer hides the field, so the handshake leaves the block data in the
            // field untouched.
            byte[] ReadBuf = new byte[20];
            byte[] CmdLine = new byte[2];
            CmdLine[0] = 0x81;
            // Refresh Bootcode
            for (int i = 0; i < 20; i++)
            {
                // send 0x81
                p.m_Port.ClearReadBuf();
                p.m_Port.SendData(CmdLine, 0, 1);
                p.m_Port.ReadData(ReadBuf, 0, 1);

                // RX 0x81
                if (ReadBuf[0] == 0x81)
                {
                    break;
                }
            }
            if (ReadBuf[0] != 0x81)
            {
                return false;
            }

            Thread.Sleep(10);

            CmdLine[0] = 0x87;
            bool Connected = false;
            for (int i = 0; i < 10; i++)
            {
                p.m_Port.ClearReadBuf();
                p.m_Port.SendData(CmdLine, 0, 1);
                Thread.Sleep(10);
                p.m_Port.ReadData(ReadBuf, 0, 1);
                if (ReadBuf[0] != 0x87)
                {
                    Thread.Sleep(50);
                }
                else
                {
                    p.m_Port.ReadData(ReadBuf, 0, 1);

                    if (ReadBuf[0] != 0x0B && ReadBuf[0] != 0x0C)
                    {
                        return false;
                    }
                    // Get version
                    p.m_Port.ReadData(ReadBuf, 0, 12);
                    // A zero byte ends the 12 version characters. Bytes 13..19 stay zero.
                    ReadBuf[12] = 0x00;
                    Connected = true;
                    break;
                }
            }
            if (!Connected)
            {
                return false;
            }

            // Get version
            // Encoding.Default is the system ANSI code page. All 20 bytes are decoded, so the
            // string carries trailing zero characters.
            p.SetVersionInfo(Encoding.Default.GetString(ReadBuf));

            return true;
        }

        /// <summary>
        /// The device echoes the three address bytes. Anything but an exact echo counts as failure.
        /// </summary>
        private bool FlashAddr_Setting(byte H_Addr, byte M_Addr, byte L_Addr)
        {
            byte[] RxBuf = new byte[5];
            byte[] TxBuf = new byte[3];

            TxBuf[0] = H_Addr;
            TxBuf[1] = M_Addr;
            TxBuf[2] = L_Addr;
            try
            {
                p.m_Port.SendData(TxBuf, 0, 3);
                // The 50 ms pause lets the echo arrive before the 3-byte read.
                Thread.Sleep(50);
                p.m_Port.ReadData(RxBuf, 0, 3);

                // check rx
                if ((RxBuf[0] != TxBuf[0]) || (RxBuf[1] != TxBuf[1]) || (RxBuf[2] != TxBuf[2]))
                {
                    return false;	// error
                }

                return true;	// success
            }
            catch
            {
                // something wrong
                p.m_Port.ClearSerialItem();
                MessageBox.Show("Loss of COM port connection");
                return false;
            }
        }

        /// <summary>
        /// Exchange: 0x86 is echoed, then 512 bytes of m_pBuf_Analysis from index * 512 are sent,
        /// then 0x5A acknowledges. The buffer has to hold at least (index + 1) * 512 bytes.
        /// </summary>
        private bool Bank0_Write(int index)
        {
            byte[] ReadBuf = new byte[2];
            byte[] CmdLine = new byte[2];
            CmdLine[0] = 0x86;

            try
            {
                // send 0x86
                p.m_Port.SendData(CmdLine, 0, 1);
                p.m_Port.ReadData(ReadBuf, 0, 1);
                // RX 0x86 ?
                if (ReadBuf[0] != 0x86)
                {
                    return false;
                }

                p.m_Port.SendData(p.m_pBuf_Analysis, index * 512, 512);

                Thread.Sleep(10);
                p.m_Port.ReadData(ReadBuf, 0, 1);
                //RX 0x5A ?
                if (ReadBuf[0] != 0x5A)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same exchange as Bank0_Write but sends from p.RollbackFirmwareBuffer. Port exceptions
        /// are not caught here and reach the caller.
        /// </summary>
        private bool Rollback_Write(int index)
        {
            byte[] ReadBuf = new byte[2];
            byte[] CmdLine = new byte[2];
            CmdLine[0] = 0x86;

            // send 0x86
            p.m_Port.SendData(CmdLine, 0, 1);
            p.m_Port.ReadData(ReadBuf, 0, 1);
            // RX 0x86 ?
            if (ReadBuf[0] != 0x86)
            {
                return false;
            }

            p.m_Port.SendData(p.RollbackFirmwareBuffer, index * 512, 512);

            Thread.Sleep(10);
            p.m_Port.ReadData(ReadBuf, 0, 1);
            //RX 0x5A ?
            if (ReadBuf[0] != 0x5A)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads block index (0x85 echo, 512 data bytes, 0x5A) into the ReadBuf field and compares
        /// it with the same 512 bytes of m_pBuf_Analysis. The field has to be allocated with 512
        /// bytes first.
        /// </summary>
        private bool Bank0_Read(int index)
        {
            byte[] AckBuf = new byte[2];
            byte[] CmdLine = new byte[2];
            int BufPoint = 512 * index;
            CmdLine[0] = 0x85;

            // send 0x85
            p.m_Port.SendData(CmdLine, 0, 1);
            p.m_Port.ReadData(AckBuf, 0, 1);
            // RX 0x85 ?
            if (AckBuf[0] != 0x85)
            {
                return false;
            }

            // Waits up to 20 x 50 ms = 1 s for 513 bytes (data plus acknowledge), then reads
            // regardless.
            for (int i = 0; i < 20; i++)
            {
                if (p.m_Port.GetReadBufferNum >= (512 + 1))
                {
                    break;
                }

                Thread.Sleep(50);
            }

            // Get Data from firmware
            if (p.m_Port.ReadData(ReadBuf, 0, 512) != 512)
            {
                return false;
            }

            // RX 0x5A ?
            p.m_Port.ReadData(AckBuf, 0, 1);
            if (AckBuf[0] != 0x5A)
            {
                return false;
            }

            // COMPARE
            for (int i = 0; i < 512; i++)
            {
                if (p.m_pBuf_Analysis[BufPoint + i] != ReadBuf[i])
                {
                    return false;
                }
            }
            return true;

        }

        private byte GetRollbackFirmware(int index)
        {
            uint BlankCount = 0;
            byte[] AckBuf = new byte[2];
            byte[] CmdLine = new byte[2];
            CmdLine[0] = 0x85;

            try
            {
                // send 0x85
                p.m_Port.SendData(CmdLine, 0, 1);
                p.m_Port.ReadData(AckBuf, 0, 1);
                // RX 0x85 ?
                if (AckBuf[0] != 0x85)
                {
                    return 0;
                }

                // Same 1 s wait for 512 data bytes plus the acknowledge.
                for (int i = 0; i < 20; i++)
                {
                    if (p.m_Port.GetReadBufferNum >= (512 + 1))
                    {
                        break;
                    }

                    Thread.Sleep(50);
                }

                // Get Data from firmware
                if (p.m_Port.ReadData(ReadBuf, 0, 512) != 512)
                {
                    return 0;
                }

                // RX 0x5A ?
                p.m_Port.ReadData(AckBuf, 0, 1);
                if (AckBuf[0] != 0x5A)
                {
                    return 0;
                }

                // Check the all data is 0xff (blank) or not
                // To find the end of the current firmware

                for (int i = 0; i < 512; i++)
                {
                    if(ReadBuf[i] == 0xff)
                    {
                        BlankCount += 1;
                    }
                }

                // Only a block of 512 0xFF bytes ends the read. A single byte that differs makes
                // it a data block.
                if (BlankCount == 512)
                {
                    // Rollback firmware is done because the read buffer is all 0xff
                    return 2;
                }
                return 1;
            }
            catch
            {
                // Cannot read the data from the chip
                p.ErrorOccur_Index = 1;
                p.m_Port.ClearSerialItem();
                MessageBox.Show("Loss of COM port connection");
                return 0;
            }
            

        }
        
    }
}
