/*
 * Keeps one binary file open at a time as the current slot and offers typed reads and writes on
 * it. Slot files live in a Saves folder under the user's documents. OpenSlot or OpenSlotFromPath
 * shares one FileStream between a BinaryWriter and a BinaryReader, both starting at offset 0. The
 * caller then uses Read<T> or Write in an order of its own choosing and finishes with CloseSlot.
 * The file records no types, so reads must follow the same sequence of types as the writes that
 * produced it.
 */
using UnityEngine;
using System;
using System.IO;

public class StorageService : GameService
{
    #region Fields
    /// <summary>
    /// OpenSlot accepts slot numbers 0 to maxSlots - 1; the count drops to 0 when the save folder
    /// cannot be created.
    /// </summary>
    private int maxSlots = 2;
    /// <summary>
    /// -1 means no slot is open.
    /// </summary>
    private int currentSlot = -1;
    /// <summary>
    /// Length of the slot at the time it was opened, shown on the debug display; later writes do
    /// not update it.
    /// </summary>
    private long fileSize = 0;
    /// <summary>
    /// Folder name under My Games; the first Initialize parameter replaces it when exactly two
    /// parameters are given.
    /// </summary>
    private string gameName = "Simbus12";
    #endregion

    #region Profile fields
    public bool bInit = false;
    /// <summary>
    /// Shared by writer and reader, so a read or a write moves the position the other one uses.
    /// </summary>
    public FileStream fileStream = null;
    private BinaryWriter writer;
    private BinaryReader reader;
    private string dataPath;
    #endregion

    #region Initialize/Deinitialize
    public override void Initialize(params object[] parameters)
    {
        Debug.Log("StorageService::Initialize()");
        Name = "StorageService";

        // Obtener los numeros de slot que vamos a usar
        if (parameters != null)
        {
            // Only exactly two parameters, game name and then slot count, override the defaults;
            // any other count keeps them.
            if (parameters.Length == 2)
            {
                gameName = Convert.ToString(parameters[0]);
                maxSlots = Convert.ToInt32(parameters[1]);
            }
        }
        // Keeps the slot count between 0 and 1000.
        maxSlots = MathHelper.Clamp(maxSlots, 0, 1000);

        // Create save directory if it doesn't exist in Saves

        dataPath = Application.persistentDataPath;
		// For example, with the default game name, saves go to the user's documents folder under
		// My Games, in that name's Saves folder.
		dataPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/My Games/" + gameName + "/Saves";

        try
        {
            if (!Directory.Exists(dataPath))
            {
                Directory.CreateDirectory(dataPath);
            }
        }
        catch (Exception ex)
        {
            // With no slots every OpenSlot fails, so callers get false rather than an exception.
            maxSlots = 0;
            Debug.LogError(ex.ToString());
        }

        // The parameters are not passed on to the base class.
        base.Initialize();
        bInit = true;
    }

    public override void DeInitialize()
    {
        // Closing flushes any open slot before the service goes away.
        CloseSlot();
        base.DeInitialize();
    }
    #endregion

    #region Frame
    /// <summary>
    /// Each frame adds the path, slot count, current slot and sizes to the on-screen debug text.
    /// The live length line appears only while a slot is open.
    /// </summary>
    protected override void Frame()
    {
        // Print status on screen
        ScreenDebugInfo.AppendLine("Path: " + dataPath);           // Directorio de salvado
        ScreenDebugInfo.AppendLine("Slots: " + maxSlots);          // Numero total de slots 
        ScreenDebugInfo.AppendLine("Current: " + currentSlot);     // Slot actual
        ScreenDebugInfo.AppendLine("Slot: " + fileSize + " bytes");// Tamaño en bytes del slot actual
    if (currentSlot != -1)
        ScreenDebugInfo.AppendLine("Slot" + currentSlot + ": " + SlotLenght + " bytes");
    }
    #endregion

    #region Operational
    public bool OpenSlot(int slotNumber)
    {
        // Asking for the slot that is already current fails this check: it logs an error but
        // returns true, because the existing stream stays open.
        if (slotNumber >= 0 && slotNumber < maxSlots && slotNumber != currentSlot)
        {
            // Solo cerramos el slot anterior si lo hubiese
            if (fileStream != null)
            {
                CloseSlot();
            }

            // Creamos el slot
            string file = dataPath + "/slot." + String.Format("{0:000}", slotNumber);
            try
            {
                // Slot 0 maps to slot.000 and slot 12 to slot.012. OpenOrCreate makes an empty
                // file on first use, so a new profile opens with length 0.
                fileStream = new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                if (fileStream != null)
                {
                    currentSlot = slotNumber;

                    writer = new BinaryWriter(fileStream);
                    reader = new BinaryReader(fileStream);

                    // Moves both the stream and the writer to offset 0.
                    SlotPosition = 0;
                    fileSize = fileStream.Length;

                    Notifications<int>.Invoke("OnOpenSlot", slotNumber);
                }
                else
                {
                    Debug.LogError("Unable to open '" + file + "'");
                }
            }
            catch (System.IO.IOException ex)
            {
                // Only IOException is caught. After a failure fileStream is null, because any
                // earlier slot was already closed, so the method returns false.
                Debug.LogError("Exception raise: '" + ex.ToString() + "'");
            }
        }
        else
        {
            Debug.LogError("Invalid slot " + slotNumber);
        }
        return !(fileStream == null);
    }

    /// <summary>
    /// Opens an existing file read-only under a caller-chosen slot number without checking it
    /// against maxSlots. A missing file throws; the error is logged and the method returns false.
    /// </summary>
    public bool OpenSlotFromPath(string filePath, int slotNumber)
    {
        // Solo cerramos el slot anterior si lo hubiese
        if (fileStream != null)
        {
            CloseSlot();
        }
        try
        {
            fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            if (fileStream != null)
            {
                currentSlot = slotNumber;

                // A read-only stream reports CanWrite as false, so writer is null and every Write
                // only logs.
                writer = fileStream.CanWrite ? new BinaryWriter(fileStream) : null;
                reader = new BinaryReader(fileStream);

                SlotPosition = 0;
                fileSize = fileStream.Length;

                Notifications<int>.Invoke("OnOpenSlot", slotNumber);
            }
            else
            {
                Debug.LogError("Unable to open '" + filePath + "'");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception raise: '" + ex.ToString() + "'");
        }
        return !(fileStream == null);
    }

    /// <summary>
    /// OnCloseSlot fires even when no slot was open, and in that case it carries -1.
    /// </summary>
    public void CloseSlot()
    {
        if (fileStream != null)
        {
            writer = null;
            reader = null;

            // Close the stream
            fileStream.Flush();
            fileStream.Close();

            // Free memory taken by FileStream
            fileStream = null;
        }
        Notifications<int>.Invoke("OnCloseSlot", currentSlot);
        currentSlot = -1;
    }

    /// <summary>
    /// Returns a boxed value that callers cast. On any failure it logs and returns default(T),
    /// which is 0 for numbers, false for bool and null for string.
    /// </summary>
    public object Read<T>()
    {
        if (reader != null)
        {
            // Each fixed-size type is read only when enough bytes remain; for example, an int
            // needs 4 bytes and a Vector3 needs 12.
            long bytesAvailable = fileStream.Length - fileStream.Position;
            if (bytesAvailable > 0)
            {
                Type type = typeof(T);

                // Generic methods to read
                try
                {
                    if (type == typeof(bool) && sizeof(bool) <= bytesAvailable)
                    {
                        return reader.ReadBoolean();
                    }
                    if (type == typeof(byte) && sizeof(byte) <= bytesAvailable)
                    {
                        return reader.ReadByte();
                    }
                    if (type == typeof(int) && sizeof(int) <= bytesAvailable)
                    {
                        return reader.ReadInt32();
                    }
                    if (type == typeof(float) && sizeof(float) <= bytesAvailable)
                    {
                        return reader.ReadSingle();
                    }
                    if (type == typeof(double) && sizeof(double) <= bytesAvailable)
                    {
                        return reader.ReadDouble();
                    }
                    // Strings skip the size check because their length prefix is only known once
                    // read. A truncated string raises EndOfStreamException, a kind of IOException,
                    // which the catch below logs.
                    if (type == typeof(string))
                    {
                        string s = reader.ReadString();
                        return (s == null) ? string.Empty : s;
                    }
                    if (type == typeof(Color) && sizeof(float) * 4 <= bytesAvailable)
                    {
                        return ReadColor();
                    }
                    if (type == typeof(Vector2) && sizeof(float) * 2 <= bytesAvailable)
                    {
                        return ReadVector2();
                    }
                    if (type == typeof(Vector3) && sizeof(float) * 3 <= bytesAvailable)
                    {
                        return ReadVector3();
                    }
                    if (type == typeof(Quaternion) && sizeof(float) * 4 <= bytesAvailable)
                    {
                        return ReadQuaternion();
                    }
                    // Reached for unlisted types, or when fewer bytes remain than the type needs;
                    // no bytes are consumed, so the position is unchanged.
                    Debug.LogError("Unrecognized data type or end of file");
                }
                catch (System.IO.IOException ex)
                {
                    Debug.LogError(ex.ToString());
                }
            }
            else
            {
                Debug.LogError("End of file");
            }
        }
        else
        {
            Debug.LogError("Reader nor ready");
        }
        return default(T);
    }

    /// <summary>
    /// Writes the value in the layout Read&lt;T&gt; expects for its runtime type. With flush true,
    /// the default, the stream is flushed after each value.
    /// </summary>
    public void Write(object value, bool flush = true)
    {
        if (writer != null)
        {
            Type type = value.GetType();

            // Standard methods to write
            try
            {
                if (type == typeof(bool))
                {
                    writer.Write((bool)value);
                }
                else if (type == typeof(byte))
                {
                    writer.Write((byte)value);
                }
                else if (type == typeof(int))
                {
                    writer.Write((int)value);
                }
                else if (type == typeof(float))
                {
                    writer.Write((float)value);
                }
                else if (type == typeof(double))
                {
                    writer.Write((double)value);
                }
                else if (type == typeof(string))
                {
                    writer.Write((string)value);
                }
                else if (type == typeof(Color))
                {
                    WriteColor((Color)value);
                }
                else if (type == typeof(Vector2))
                {
                    WriteVector2((Vector2)value);
                }
                else if (type == typeof(Vector3))
                {
                    WriteVector3((Vector3)value);
                }
                else if (type == typeof(Quaternion))
                {
                    WriteQuaternion((Quaternion)value);
                }
                else
                {
                    // Unlisted types write nothing, but the flush below still runs.
                    Debug.LogWarning("Unrecognized data type");
                }

                // Write changes
                if (flush)
                {
                    fileStream.Flush();
                }
            }
            catch (System.IO.IOException ex)
            {
                Debug.LogError(ex.ToString());
            }
        }
        else
        {
            Debug.LogError("Writer not ready");
        }
    }

    /// <summary>
    /// Flushes pending data without closing the slot, for use after Writes made with flush false.
    /// </summary>
    public void Flush()
    {
        if (fileStream != null)
        {
            // Write changes
            fileStream.Flush();
        }
    }
    #endregion

    #region Misc
    // Generic methods to read
    protected Color ReadColor()
    {
        // The component order r, g, b, a must match WriteColor.
        float r = reader.ReadSingle();
        float g = reader.ReadSingle();
        float b = reader.ReadSingle();
        float a = reader.ReadSingle();
        return new Color(r, g, b, a);
    }
    /// <summary>
    /// Vectors and quaternions are stored as consecutive 4-byte floats in x, y, z, w order, as far
    /// as the type has components.
    /// </summary>
    protected Vector2 ReadVector2()
    {
        float x = reader.ReadSingle();
        float y = reader.ReadSingle();
        return new Vector2(x, y);
    }
    protected Vector3 ReadVector3()
    {
        float x = reader.ReadSingle();
        float y = reader.ReadSingle();
        float z = reader.ReadSingle();
        return new Vector3(x, y, z);
    }
    protected Quaternion ReadQuaternion()
    {
        float x = reader.ReadSingle();
        float y = reader.ReadSingle();
        float z = reader.ReadSingle();
        float w = reader.ReadSingle();
        return new Quaternion(x, y, z, w);
    }

    // Generic methods to write
    protected void WriteColor(Color value)
    {
        // Four floats make 16 bytes, which is the size Read<T> checks for before calling
        // ReadColor.
        writer.Write(value.r);
        writer.Write(value.g);
        writer.Write(value.b);
        writer.Write(value.a);
    }
    protected void WriteVector2(Vector2 value)
    {
        writer.Write(value.x);
        writer.Write(value.y);
    }
    protected void WriteVector3(Vector3 value)
    {
        writer.Write(value.x);
        writer.Write(value.y);
        writer.Write(value.z);
    }
    protected void WriteQuaternion(Quaternion value)
    {
        writer.Write(value.x);
        writer.Write(value.y);
        writer.Write(value.z);
        writer.Write(value.w);
    }

    // Getters / Setters
    public void SlotDelete()
    {
        // Works only for a slot opened by number. The file path is built from currentSlot before
        // CloseSlot resets it to -1.
        if (currentSlot != -1)
        {
            string file = dataPath + "/slot." + String.Format("{0:000}", currentSlot);
            CloseSlot();
            File.Delete(file);
        }
    }

    public void SlotClear()
    {

        // Rewinds and truncates to zero length but keeps the slot open, so the next Writes start
        // at the beginning.
        if (fileStream != null)
        {
            // Clear slot file
            SlotPosition = 0;
            fileStream.SetLength(0);

            // Write changes
            fileStream.Flush();
        }
    }

    /// <summary>
    /// True only when the position equals the length; false when no slot is open.
    /// </summary>
    public bool SlotEOF
    {
        get
        {
            if (fileStream != null)
            {
                return fileStream.Length == fileStream.Position;
            }
            return false;
        }
    }

    public long SlotPosition
    {
        get
        {
            if (fileStream != null)
            {
                return fileStream.Position;
            }
            return 0;
        }
        set
        {
            if (fileStream != null)
            {
                // Out-of-range positions are clamped: -5 becomes 0, and 150 in a 100-byte file
                // becomes 100.
                long pos = MathHelper.Clamp(value, 0, fileStream.Length);

                fileStream.Position = pos;
                fileStream.Seek(pos, System.IO.SeekOrigin.Begin);
                // The writer is moved to the same offset through its own Seek.
                if (writer != null)
                    writer.Seek((int)pos, System.IO.SeekOrigin.Begin);
            }
        }
    }

    /// <summary>
    /// Current length of the open file, 0 when none; unlike fileSize, it includes writes made since
    /// opening.
    /// </summary>
    public long SlotLenght
    {
        get
        {
            if (fileStream != null)
            {
                return fileStream.Length;
            }
            return 0;
        }
    }

    public int CurrentSlot
    {
        get
        {
            return currentSlot;
        }
    }

    public string DataPath
    {
        get
        {
            return dataPath;
        }
    }
    #endregion
}
