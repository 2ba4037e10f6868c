/*
 * Exports clock punches from fixed-layout binary files to one indented JSON file, for a date range
 * given as two command-line arguments. Main scans horo000 through horo799 in the application
 * directory and hands each existing file to ReadHoroFile. ReadHoroFile looks up the employee by
 * the file's number in employes.dat, copies the file's first bytes into a TimeCard of 80 PunchCard
 * slots, and keeps the punches that touch the range, each named from fonction.dat. Kept results go
 * into one dictionary keyed by file number, which is serialized once at the end. A static
 * constructor hooks assembly resolution so Newtonsoft.Json can be found in a subdirectory or
 * beside the executable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace ObbeVel
{
  internal class Program
  {
    static Program()
    {
      // Registering here puts the handler in place before Main's body runs.
      AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(UseMiriRenDll);
    }

    /// <summary>
    /// The runtime calls this only when its normal probing fails. Names other than Newtonsoft.Json
    /// get null, so their load failure proceeds as usual.
    /// </summary>
    private static Assembly UseMiriRenDll(object sender, ResolveEventArgs args)
    {
      // The requested name is a full display name with version and culture after the simple name,
      // hence the prefix test.
      if (args.Name.StartsWith("Newtonsoft.Json"))
      {
        // Get application directory
        string appDir = AppDomain.CurrentDomain.BaseDirectory;
        
        // First try to use Newtonsoft.Json from MiriRenFiles subdirectory
        string payDllPath = Path.Combine(appDir, "MiriRenFiles", "Newtonsoft.Json.dll");
        if (File.Exists(payDllPath))
        {
          // The MiriRenFiles copy is tried first, so if both copies exist, that one is loaded.
          return Assembly.LoadFrom(payDllPath);
        }

        // Fall back to Newtonsoft.Json in the root app directory
        string appDllPath = Path.Combine(appDir, "Newtonsoft.Json.dll");
        if (File.Exists(appDllPath))
        {
          return Assembly.LoadFrom(appDllPath);
        }
      }
      // Reached when neither copy exists or the name did not match.
      return null;
    }

    static void Main(string[] args)
    {
      // Exactly two arguments are required; anything else prints usage and exits without writing
      // output.
      if (args.Length != 2)
      {
        Console.WriteLine("Usage: VTAE.exe <start_date> <end_date>");
        Console.WriteLine("Date format: yyyy-MM-dd");
        return;
      }

      try
      {
        // Get the current executable directory
        string appDir = AppDomain.CurrentDomain.BaseDirectory;
        // The backslash is embedded in the segment, so the nested EXPORTS and HORO folders come
        // from one string. CreateDirectory does nothing if the folder exists.
        string outputDir = Path.Combine(appDir, "EXPORTS\\HORO");

        // Create output directory if it doesn't exist
        Directory.CreateDirectory(outputDir);

        // Parse dates
        DateTime startDate = DateTime.ParseExact(args[0], "yyyy-MM-dd", null);
        // The end date is pushed to the last second of its day, so an end argument of day D
        // includes punches up to D 23:59:59. A malformed date throws FormatException, which the
        // outer catch reports.
        DateTime endDate = DateTime.ParseExact(args[1], "yyyy-MM-dd", null).AddDays(1).AddSeconds(-1);

        // Get all HORO files from 0 to 799 (since from 800 on they are rather backup files).
        var employeeRecords = new Dictionary<int, EmployeeRecords>();
        for (int i = 0; i <= 799; i++)
        {
          // D3 pads the number to three digits, so i = 7 gives horo007.dat.
          string horoPath = Path.Combine(appDir, $"horo{i:D3}.dat");
          if (File.Exists(horoPath))
          {
            // Adds to employeeRecords only when a matching punch is found; missing files are
            // skipped silently.
            ReadHoroFile(horoPath, i, startDate, endDate, employeeRecords);
          }
        }

        // Create JSON output
        string json = JsonConvert.SerializeObject(employeeRecords, Formatting.Indented);
        string outputPath = Path.Combine(outputDir, "attendance_output.json");

        // Save JSON file
        File.WriteAllText(outputPath, json);

        Console.WriteLine($"Processing complete. Output file created {outputPath}");
      }
      catch (Exception ex)
      {
        // Any failure in parsing, folder creation, serialization or writing ends the run with this
        // message.
        Console.WriteLine($"Error: {ex.Message}");
      }
    }

    /// <summary>
    /// punchIn and punchOut are the range bounds, not a punch. The file number doubles as the
    /// employee's record index in employes.dat.
    /// </summary>
    private static void ReadHoroFile(string filePath, int employeeHoroFile, DateTime punchIn, DateTime punchOut, 
      Dictionary<int, EmployeeRecords> employeeRecords)
    {
      try
      {
        string folderPath = Path.GetDirectoryName(filePath);
        (string employeeName, int payrollCode) = GetEmployeeInfo(Path.GetDirectoryName(filePath), employeeHoroFile);

        // Skip if employee not found or is invalid
        if (string.IsNullOrWhiteSpace(employeeName) || employeeName == "Unknown" ||
            employeeName == "Invalid Employee" || employeeName == "Error")
        {
          return;
        }

        // ReadWrite sharing lets the file be opened while another process still holds it for
        // writing.
        using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
          // The marshaled TimeCard is 80 slots of 88 bytes each, 7040 bytes in all.
          byte[] buffer = new byte[Marshal.SizeOf(typeof(TimeCard))];
          // Only that leading block is read. A shorter file leaves the rest of the buffer zero, so
          // those slots look empty and are skipped below.
          fs.Read(buffer, 0, buffer.Length);
          TimeCard timeCard = ByteArrayToTimeCard(buffer);

          // Stays false when no punch matches, so the employee is left out of the output entirely.
          bool hasPunchInSameDate = false;

          // Initialize employee record
          var employeeRecord = new EmployeeRecords
          {
            EmployeeName = employeeName,
            PayrollCode = payrollCode,
            Punches = new List<PunchRecord>()
          };

          // Process each punch
          for (int i = 0; i < timeCard.Punches.Length; i++)
          {
            // The slot index is kept as PunchIndex, so gaps show where empty or out-of-range slots
            // were skipped.
            var punch = timeCard.Punches[i];

            // Skip if it's an empty card
            if (punch.TimeIn == 0 && punch.TimeOut == 0) continue;

            // Convert Unix timestamps to DateTime
            DateTime? timeIn = UnixTimeToDateTime(punch.CustomIn != 0 ? punch.CustomIn : punch.TimeIn);
            // Each side uses its custom value when nonzero, else the raw one. A side still zero
            // becomes null, so a punch with only an in time has a null TimeOut.
            DateTime? timeOut = UnixTimeToDateTime(punch.CustomOut != 0 ? punch.CustomOut : punch.TimeOut);

            // Check if the time card falls within start and end date/time.
            if (IsWithinDateRange(timeIn, timeOut, punchIn, punchOut))
            {
              // Reached once per matching punch; a single match is enough to keep the employee.
              hasPunchInSameDate = true;

              // Get task description for main punch
              string taskDescription = GetTaskDescription(Path.GetDirectoryName(filePath), punch.Task);
              (string departmentDescription, int departmentNumber) = GetDepartmentInfo(Path.GetDirectoryName(filePath), punch.Task);

              // Create punch record
              var punchRecord = new PunchRecord
              {
                PunchIndex = i,
                TimeIn = timeIn,
                TimeOut = timeOut,
                TaskId = punch.Task,
                TaskDescription = taskDescription
              };

              employeeRecord.Punches.Add(punchRecord);
            }
          }

          // Only add to dictionary if we found matching punches
          if (hasPunchInSameDate)
          {
            // One entry per HORO file, keyed by its number.
            employeeRecords[employeeHoroFile] = employeeRecord;
          }
        }
      }
      catch (Exception ex)
      {
        // A failure here is reported and skipped, so the loop in Main goes on with the next file.
        Console.WriteLine($"Error processing file {filePath}: {ex.Message}");
      }
    }

    /// <summary>
    /// True if either end falls inside the range, or the punch spans it. With a range of day D, a
    /// punch in at D-1 22:00 and out at D 06:00 matches on its out time. Comparisons with a null
    /// side are false, so only the other side can match.
    /// </summary>
    private static bool IsWithinDateRange(DateTime? timeIn, DateTime? timeOut, DateTime startDate, DateTime endDate)
    {
      if (timeIn == null && timeOut == null) return false;
      if ((timeIn >= startDate && timeIn <= endDate) || (timeOut >= startDate && timeOut <= endDate) ||
        ((timeIn <= startDate) && timeOut >= endDate)) return true;
      else return false;
    }

    /// <summary>
    /// Zero means "no time" and maps to null. Other values are seconds since the Unix epoch in UTC,
    /// converted to the machine's local time zone.
    /// </summary>
    private static DateTime? UnixTimeToDateTime(int unixTime)
    {
      if (unixTime == 0) return null;

      try
      {
        return DateTimeOffset.FromUnixTimeSeconds(unixTime).LocalDateTime;
      }
      catch
      {
        return null;
      }
    }

    private static TimeCard ByteArrayToTimeCard(byte[] buffer)
    {
      // Pinning keeps the array from moving while its address is read. The finally block frees the
      // pin even if the copy throws.
      GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
      try
      {
        return (TimeCard)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(TimeCard));
      }
      finally
      {
        handle.Free();
      }
    }

    /// <summary>
    /// Returns "Unknown" when employes.dat is missing, "Invalid Employee" when the record starts
    /// past the end of the file, "Error" on an exception, and an empty name when the stored name is
    /// blank. ReadHoroFile skips all four cases.
    /// </summary>
    private static (string employeeName, int payrollCode) GetEmployeeInfo(string folderPath, int employeeNumber)
    {
      try
      {
        string employeesPath = Path.Combine(folderPath, "employes.dat");
        if (!File.Exists(employeesPath))
        {
          return ("Unknown", 0);
        }

        using (FileStream fs = new FileStream(employeesPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
          // Calculate offset for the employee record (609 bytes per record)
          long offset = employeeNumber * 609;

          if (offset >= fs.Length)
          {
            return ("Invalid Employee", 0);
          }

          // Seek to the employee record
          fs.Seek(offset, SeekOrigin.Begin);

          // Read name (first 25 bytes of the record)
          byte[] nameBytes = new byte[25];
          fs.Read(nameBytes, 0, 25);

          // Find null terminator and create string
          int nullTerminatorIndex = Array.IndexOf(nameBytes, (byte)0);
          if (nullTerminatorIndex != -1)
          {
            // Bytes after the first zero are dropped; with no zero all 25 bytes are used.
            nameBytes = nameBytes.Take(nullTerminatorIndex).ToArray();
          }

          string name = System.Text.Encoding.ASCII.GetString(nameBytes).Trim();

          // Read payroll number (4 bytes at offset 164)
          fs.Seek(offset + 164, SeekOrigin.Begin);
          byte[] payrollBytes = new byte[4];
          fs.Read(payrollBytes, 0, 4);
          // The payroll code is read in the machine's byte order.
          int payrollCode = BitConverter.ToInt32(payrollBytes, 0);

          return (string.IsNullOrWhiteSpace(name) ? string.Empty : name, payrollCode);
        }
      }
      catch (Exception)
      {
        return ("Error", 0);
      }
    }

    /// <summary>
    /// Accepts task numbers 0 to 39 in 35-byte records, so task 3 starts at byte 105. A missing
    /// file gives "Unknown Task", an out-of-range id gives "Invalid Task", and a blank name or an
    /// exception gives "Task 3".
    /// </summary>
    private static string GetTaskDescription(string folderPath, int taskId)
    {
      try
      {
        string tasksPath = Path.Combine(folderPath, "fonction.dat");
        if (!File.Exists(tasksPath))
        {
          return "Unknown Task";
        }

        using (FileStream fs = new FileStream(tasksPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
          if (taskId < 0 || taskId >= 40) // Maximum 40 tasks
          {
            return "Invalid Task";
          }

          // Calculate offset for the task record (35 bytes per task)
          long offset = taskId * 35;

          if (offset >= fs.Length)
          {
            return "Invalid Task";
          }

          // Seek to the task record
          fs.Seek(offset, SeekOrigin.Begin);

          // Read description (25 bytes)
          byte[] descriptionBytes = new byte[25];
          fs.Read(descriptionBytes, 0, 25);

          // Find null terminator and create string
          int nullTerminatorIndex = Array.IndexOf(descriptionBytes, (byte)0);
          if (nullTerminatorIndex != -1)
          {
            descriptionBytes = descriptionBytes.Take(nullTerminatorIndex).ToArray();
          }

          string description = System.Text.Encoding.ASCII.GetString(descriptionBytes).Trim();

          return string.IsNullOrWhiteSpace(description) ? $"Task {taskId}" : description;
        }
      }
      catch (Exception)
      {
        return $"Task {taskId}";
      }
    }

    /// <summary>
    /// Reasons are 50-byte records with a 25-byte name, so reason 2 starts at byte 100. Every miss
    /// returns an empty string rather than a placeholder.
    /// </summary>
    private static string GetReasonDescription(string folderPath, byte reasonId)
    {
      try
      {
        string reasonsPath = Path.Combine(folderPath, "file78.dat");
        if (!File.Exists(reasonsPath))
        {
          return string.Empty;
        }

        using (FileStream fs = new FileStream(reasonsPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
          if (reasonId < 0 || reasonId >= 30) // Maximum 30 reasons
          {
            return string.Empty;
          }

          // Calculate offset for the reason record (50 bytes per reason)
          long offset = reasonId * 50;

          if (offset >= fs.Length)
          {
            return string.Empty;
          }

          // Seek to the reason record
          fs.Seek(offset, SeekOrigin.Begin);

          // Read description (25 bytes)
          byte[] descriptionBytes = new byte[25];
          fs.Read(descriptionBytes, 0, 25);

          // Find null terminator and create string
          int nullTerminatorIndex = Array.IndexOf(descriptionBytes, (byte)0);
          if (nullTerminatorIndex != -1)
          {
            descriptionBytes = descriptionBytes.Take(nullTerminatorIndex).ToArray();
          }

          string description = System.Text.Encoding.ASCII.GetString(descriptionBytes).Trim();

          return string.IsNullOrWhiteSpace(description) ? string.Empty : description;
        }
      }
      catch (Exception)
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Departments are 1025-byte records laid out like Department: a 25-byte name, then a 4-byte
    /// code at offset 25. Id 2 starts at byte 2050. A blank name returns code 0 without reading the
    /// code.
    /// </summary>
    private static (string departmentDescription, int departmentNumber) GetDepartmentInfo(string folderPath, int departmentId)
    {
      try
      {
        string depPath = Path.Combine(folderPath, "file158.dat");
        if (!File.Exists(depPath))
        {
          return (string.Empty, 0);
        }

        using (FileStream fs = new FileStream(depPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
          if (departmentId < 0 || departmentId >= 40) // Maximum 40 departments.
          {
            return (string.Empty, 0);
          }

          // Calculate offset for the department record (1025 bytes per department)
          long offset = departmentId * 1025; // File158.dat fixed record length=1025.

          if (offset >= fs.Length)
          {
            return (string.Empty, 0);
          }

          // Seek to the department record
          fs.Seek(offset, SeekOrigin.Begin);

          // Read description (25 bytes)
          byte[] descriptionBytes = new byte[25];
          fs.Read(descriptionBytes, 0, 25);

          // Find null terminator and create string
          int nullTerminatorIndex = Array.IndexOf(descriptionBytes, (byte)0);
          if (nullTerminatorIndex != -1)
          {
            descriptionBytes = descriptionBytes.Take(nullTerminatorIndex).ToArray();
          }

          string description = System.Text.Encoding.ASCII.GetString(descriptionBytes).Trim();

          if (string.IsNullOrWhiteSpace(description))
          {
            return (string.Empty, 0);
          }
          else
          {
            // Read code (4 bytes).
            fs.Seek(offset + 25, SeekOrigin.Begin);
            byte[] payrollBytes = new byte[4];
            fs.Read(payrollBytes, 0, 4);
            int payRate = BitConverter.ToInt32(payrollBytes, 0);
            return (description, payRate);
          }
        }
      }
      catch (Exception)
      {
        return (string.Empty, 0);
      }
    }

    /// <summary>
    /// The output shape of one kept punch, serialized as-is.
    /// </summary>
    public class PunchRecord
    {
      public DateTime? TimeIn { get; set; }
      public DateTime? TimeOut { get; set; }
      /// <summary>
      /// Computed from the two times and null if either is missing; in at 08:00 and out at 16:30
      /// gives 08:30:00.
      /// </summary>
      public TimeSpan? TotalTime => (TimeIn.HasValue && TimeOut.HasValue) ?
        TimeOut.Value - TimeIn.Value : (TimeSpan?)null;
      public int PunchIndex { get; set; }
      public int TaskId { get; set; }
      public string TaskDescription { get; set; }
    }

    public class EmployeeRecords
    {
      public string EmployeeName { get; set; }
      public int PayrollCode { get; set; }
      /// <summary>
      /// Initialized, so a new instance always has a list.
      /// </summary>
      public List<PunchRecord> Punches { get; set; } = new List<PunchRecord>();
    }

    /// <summary>
    /// Pack = 1 removes padding, giving 29 bytes, the same 25-byte name plus 4-byte code that
    /// GetDepartmentInfo reads by offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Department
    {
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
      public byte[] Description;
      public int Code; // Payroll code
    }

    /// <summary>
    /// 8 bytes with Pack = 1; five of these sit inside each PunchCard.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Pause
    {
      public int Time;
      public byte Type;
      public short Duration;
      public byte Future;
    }

    /// <summary>
    /// 88 bytes with Pack = 1; the field order must match the file byte for byte, or every later
    /// slot shifts. The four time fields hold Unix seconds, with zero meaning unset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PunchCard
    {
      public int TimeIn;
      public int TimeOut;
      public int CustomIn;
      public int CustomOut;
      /// <summary>
      /// Used as the record index into fonction.dat.
      /// </summary>
      public byte Task;
      public byte Flags;
      public byte ReasonIn;
      public byte ReasonOut;
      public float AdvanceAmount;
      public float MealAmount;
      public float OtherAmount;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
      public Pause[] Pauses;
      public int AddedShiftDuration;
      public short AdjustedBy;
      public float ManualTip;
      public byte AdjustedByBO;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
      public byte[] Future;
    }

    /// <summary>
    /// 25 bytes, matching the name length GetReasonDescription reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Reason
    {
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
      public byte[] Description;
    }

    /// <summary>
    /// 25 bytes, matching the name length GetTaskDescription reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Task
    {
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
      public byte[] Description;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TimeCard
    {
      /// <summary>
      /// Fixes the block read from each HORO file at 80 × 88 = 7040 bytes.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)] // Array of 80 punch cards per file.
      public PunchCard[] Punches;
    }
  }
}
