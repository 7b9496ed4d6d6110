/*
 * Keeps appointments and customers as two indented JSON arrays in a per-user local app data
 * folder, and creates those files on construction. Demo records are seeded only when neither file
 * existed. No records are cached: each public call reads the whole file into a list, and each
 * change writes the whole list back. ReadList handles any read or parse failure by making a
 * timestamped backup, resetting the file to an empty array and returning an empty list.
 * Appointments come back sorted by date and customers by name, and the queries filter on the
 * status strings Bekliyor, Tamamlandi, Iptal and Gelmedi.
 */
using System.IO;
using System.Text.Json;
using LanmeNix.Models;

namespace LanmeNix.Services;

/// <summary>
/// Lightweight JSON-backed persistence for LanmeNix.
/// Stores appointments & customers under the user's local app data folder.
/// </summary>
public class DatabaseService
{
    public string DataDirectory { get; }
    private readonly string _appointmentsFile;
    private readonly string _customersFile;
    private readonly JsonSerializerOptions _jsonOptions = new() { WriteIndented = true };

    public DatabaseService()
    {
        DataDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "MelrerexSuite", "LanmeNix");
        Directory.CreateDirectory(DataDirectory);

        _appointmentsFile = Path.Combine(DataDirectory, "appointments.json");
        _customersFile = Path.Combine(DataDirectory, "customers.json");
        // Must be computed before EnsureJsonFile runs, because afterwards both files exist; if
        // only one file is missing, no seeding happens.
        var firstRun = !File.Exists(_appointmentsFile) && !File.Exists(_customersFile);

        EnsureJsonFile(_appointmentsFile);
        EnsureJsonFile(_customersFile);

        // Seed demo data on first run
        if (firstRun) SeedDemoData();
    }

    private void SeedDemoData()
    {
        // A second guard: seeding is skipped if the appointments file already holds records.
        var existing = GetAppointments();
        if (existing.Count > 0) return;

        var customers = new List<Customer>
        {
            new() { FullName = "Ayşe Kaya", Phone = "0532 111 22 33", Email = "ayse@example.com", Sector = "Kuaför", TotalVisits = 5 },
            new() { FullName = "Mehmet Demir", Phone = "0543 222 33 44", Email = "mehmet@example.com", Sector = "Klinik", TotalVisits = 2 },
            new() { FullName = "Fatma Çelik", Phone = "0555 333 44 55", Email = "fatma@example.com", Sector = "Güzellik", TotalVisits = 8 },
            new() { FullName = "Ali Şahin", Phone = "0506 444 55 66", Email = "ali@example.com", Sector = "Servis", TotalVisits = 3 },
            new() { FullName = "Zeynep Arslan", Phone = "0551 555 66 77", Email = "zeynep@example.com", Sector = "Klinik", TotalVisits = 1 },
        };
        WriteList(_customersFile, customers);

        // Today at midnight, so AddHours(10.5) gives 10:30 today and AddDays(-1).AddHours(15)
        // gives 15:00 yesterday.
        var today = DateTime.Today;
        // These appointments leave CustomerId empty and relate to the seeded customers only
        // through the copied name and phone.
        var appointments = new List<Appointment>
        {
            new() { CustomerName = "Ayşe Kaya",   CustomerPhone = "0532 111 22 33", AppointmentDate = today.AddHours(9),  DurationMinutes = 45, ServiceName = "Saç Kesimi & Fön",       Status = "Tamamlandi", Price = 250m, ColorTag = "#8B5CF6" },
            new() { CustomerName = "Mehmet Demir", CustomerPhone = "0543 222 33 44", AppointmentDate = today.AddHours(10.5),DurationMinutes = 30, ServiceName = "Diş Muayenesi",          Status = "Bekliyor",   Price = 500m, ColorTag = "#06B6D4" },
            new() { CustomerName = "Fatma Çelik",  CustomerPhone = "0555 333 44 55", AppointmentDate = today.AddHours(13), DurationMinutes = 60, ServiceName = "Manikür & Pedikür",     Status = "Bekliyor",   Price = 350m, ColorTag = "#EC4899" },
            new() { CustomerName = "Ali Şahin",    CustomerPhone = "0506 444 55 66", AppointmentDate = today.AddDays(1).AddHours(11), DurationMinutes = 90, ServiceName = "Servis Bakımı", Status = "Bekliyor", Price = 1200m, ColorTag = "#F59E0B" },
            new() { CustomerName = "Zeynep Arslan",CustomerPhone = "0551 555 66 77", AppointmentDate = today.AddDays(1).AddHours(14), DurationMinutes = 30, ServiceName = "Kontrol Randevusu", Status = "Bekliyor", Price = 150m, ColorTag = "#10B981" },
            new() { CustomerName = "Ayşe Kaya",    CustomerPhone = "0532 111 22 33", AppointmentDate = today.AddDays(-1).AddHours(15), DurationMinutes = 45, ServiceName = "Saç Boyama", Status = "Tamamlandi", Price = 450m, ColorTag = "#8B5CF6" },
            new() { CustomerName = "Mehmet Demir", CustomerPhone = "0543 222 33 44", AppointmentDate = today.AddDays(-2).AddHours(9), DurationMinutes = 30, ServiceName = "Diş Temizliği", Status = "Iptal",     Price = 0m,   ColorTag = "#06B6D4" },
        };
        WriteList(_appointmentsFile, appointments);
    }

    // ──────────────────────────── Appointments ───────────────────────

    public List<Appointment> GetAppointments() =>
        ReadList<Appointment>(_appointmentsFile).OrderBy(x => x.AppointmentDate).ToList();

    /// <summary>
    /// Compares only the date part against the local current date.
    /// </summary>
    public List<Appointment> GetTodayAppointments() =>
        GetAppointments().Where(x => x.AppointmentDate.Date == DateTime.Today).ToList();

    /// <summary>
    /// Needs an exact, case-sensitive "Bekliyor" and a start time not yet passed, so a pending
    /// appointment from earlier today is left out.
    /// </summary>
    public List<Appointment> GetUpcomingAppointments() =>
        GetAppointments().Where(x => x.AppointmentDate >= DateTime.Now && x.Status == "Bekliyor").ToList();

    /// <summary>
    /// Appends without a HasConflict or Id check; date order is restored by the sort on the next
    /// read.
    /// </summary>
    public void AddAppointment(Appointment appointment)
    {
        var list = GetAppointments();
        list.Add(appointment);
        WriteList(_appointmentsFile, list);
    }

    public void UpdateAppointment(Appointment updated)
    {
        var list = GetAppointments();
        var idx = list.FindIndex(x => x.Id == updated.Id);
        // An Id that is not found is ignored silently and nothing is written.
        if (idx < 0) return;
        list[idx] = updated;
        WriteList(_appointmentsFile, list);
    }

    /// <summary>Check if there is a conflicting appointment at the given date/time</summary>
    public bool HasConflict(DateTime appointmentDate, int durationMinutes = 30, string? excludeId = null)
    {
        // Two spans overlap when each starts before the other ends, so touching ends do not count.
        // Example: an existing 10:30 booking of 30 minutes ends at 11:00; a new 11:00 start passes
        // because 11:00 < 11:00 is false, while a 10:45 start conflicts. Iptal and Gelmedi are
        // skipped case-insensitively. Pass excludeId when editing so the appointment does not
        // conflict with itself.
        var list = GetAppointments();
        return list.Any(x =>
            x.Id != excludeId &&
            !string.Equals(x.Status, "Iptal", StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(x.Status, "Gelmedi", StringComparison.OrdinalIgnoreCase) &&
            x.AppointmentDate < appointmentDate.AddMinutes(durationMinutes) &&
            appointmentDate < x.AppointmentDate.AddMinutes(x.DurationMinutes));
    }

    /// <summary>
    /// The status is stored as given without any check, and an unknown id writes nothing.
    /// </summary>
    public void UpdateAppointmentStatus(string id, string newStatus)
    {
        var list = GetAppointments();
        var item = list.FirstOrDefault(x => x.Id == id);
        if (item != null)
        {
            item.Status = newStatus;
            WriteList(_appointmentsFile, list);
        }
    }

    /// <summary>
    /// Rewrites the file even when no record matched.
    /// </summary>
    public void DeleteAppointment(string id)
    {
        var list = GetAppointments();
        list.RemoveAll(x => x.Id == id);
        WriteList(_appointmentsFile, list);
    }

    // ──────────────────────────── Customers ──────────────────────────

    public List<Customer> GetCustomers() =>
        ReadList<Customer>(_customersFile).OrderBy(x => x.FullName).ToList();

    public Customer? AddOrUpdateCustomer(string fullName, string phone = "", string email = "", string notes = "", string sector = "")
    {
        var list = GetCustomers();
        // Matches on the trimmed name, ignoring case, so this method adds or updates at most one
        // customer per name.
        var existing = list.FirstOrDefault(x => string.Equals(x.FullName, fullName.Trim(), StringComparison.OrdinalIgnoreCase));
        if (existing != null)
        {
            // Blank arguments leave existing fields as they are; non-blank values are stored as
            // passed, while a new customer gets trimmed values.
            if (!string.IsNullOrWhiteSpace(phone)) existing.Phone = phone;
            if (!string.IsNullOrWhiteSpace(email)) existing.Email = email;
            if (!string.IsNullOrWhiteSpace(notes)) existing.Notes = notes;
            if (!string.IsNullOrWhiteSpace(sector)) existing.Sector = sector;
            // Each matching call counts as one more visit.
            existing.TotalVisits++;
            WriteList(_customersFile, list);
            return existing;
        }
        var c = new Customer { FullName = fullName.Trim(), Phone = phone.Trim(), Email = email.Trim(), Notes = notes.Trim(), Sector = sector.Trim() };
        list.Add(c);
        WriteList(_customersFile, list);
        return c;
    }

    /// <summary>
    /// Appointments that refer to this customer are left unchanged.
    /// </summary>
    public void DeleteCustomer(string id)
    {
        var list = GetCustomers();
        list.RemoveAll(x => x.Id == id);
        WriteList(_customersFile, list);
    }

    // ──────────────────────────── Queries ────────────────────────────

    public (int total, int today, int waiting, int done, int cancelled) GetStats()
    {
        // Status matches here are exact and case-sensitive, unlike HasConflict. The cancelled
        // count combines Iptal and Gelmedi, and any other status counts only toward the total.
        var all = GetAppointments();
        return (
            total: all.Count,
            today: all.Count(x => x.AppointmentDate.Date == DateTime.Today),
            waiting: all.Count(x => x.Status == "Bekliyor"),
            done: all.Count(x => x.Status == "Tamamlandi"),
            cancelled: all.Count(x => x.Status == "Iptal" || x.Status == "Gelmedi"));
    }

    /// <summary>
    /// Counts only completed appointments dated today; with the seed data that is the 09:00
    /// booking, giving 250.
    /// </summary>
    public decimal GetTodayRevenue()
    {
        return GetAppointments()
            .Where(x => x.AppointmentDate.Date == DateTime.Today && x.Status == "Tamamlandi")
            .Sum(x => x.Price);
    }

    // ──────────────────────────── IO Helpers ─────────────────────────

    private static void EnsureJsonFile(string path)
    {
        // An empty JSON array, so the first read returns an empty list rather than failing.
        if (!File.Exists(path)) File.WriteAllText(path, "[]");
    }

    private static List<T> ReadList<T>(string path)
    {
        try
        {
            var json = File.ReadAllText(path);
            // A file holding the JSON literal null also returns an empty list.
            return JsonSerializer.Deserialize<List<T>>(json) ?? new();
        }
        catch
        {
            // Corrupted - backup & reset
            var backup = $"{path}.{DateTime.Now:yyyyMMddHHmmss}.bak";
            // The backup name has one-second precision, so two failures in the same second
            // overwrite the same backup. A file that is missing gets no backup and is recreated.
            if (File.Exists(path)) File.Copy(path, backup, true);
            File.WriteAllText(path, "[]");
            return new();
        }
    }

    /// <summary>
    /// Uses indented output, while ReadList deserializes with default options.
    /// </summary>
    private void WriteList<T>(string path, List<T> list)
    {
        var json = JsonSerializer.Serialize(list, _jsonOptions);
        File.WriteAllText(path, json);
    }
}
