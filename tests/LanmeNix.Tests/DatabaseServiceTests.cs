/*
 * Exercises the JSON-backed DatabaseService against a throwaway data folder. Each test instance
 * creates a temp directory, points XDG_DATA_HOME at it before any service is built, and deletes it
 * on dispose. Every test starts from the seed of a first open: 5 customers and 7 appointments, 3
 * of them today. It then adds its own records through Book and often opens a fresh DatabaseService
 * to prove the changes reached disk. Expected counts are seed counts plus the test's own records.
 */
using LanmeNix.Models;
using LanmeNix.Services;

namespace LanmeNix.Tests;

// XDG_DATA_HOME is process-wide: all tests stay in this one class so that they never run in parallel.
public class DatabaseServiceTests : IDisposable
{
    private readonly DirectoryInfo _home = Directory.CreateTempSubdirectory();
    /// <summary>
    /// Five days ahead keeps test bookings in the future and off today, so today's list, count and
    /// revenue still reflect only the seed.
    /// </summary>
    private readonly DateTime _day = DateTime.Today.AddDays(5);

    /// <summary>
    /// xUnit builds a new instance per test, so this runs before every test body and each service
    /// resolves its folder under that test's temp directory.
    /// </summary>
    public DatabaseServiceTests() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", _home.FullName);

    public void Dispose() => _home.Delete(true);

    /// <summary>
    /// Returns the same object passed to AddAppointment, and callers use its Id afterwards to find
    /// the stored record.
    /// </summary>
    private static Appointment Book(DatabaseService db, DateTime date, string status = "Bekliyor", int duration = 30)
    {
        var appointment = new Appointment { AppointmentDate = date, DurationMinutes = duration, Status = status, CustomerName = "Test" };
        db.AddAppointment(appointment);
        return appointment;
    }

    [Fact]
    public void FirstOpenCreatesFilesAndSeedsOnce()
    {
        var db = new DatabaseService();

        Assert.Equal(Path.Combine(_home.FullName, "MelrerexSuite", "LanmeNix"), db.DataDirectory);
        Assert.True(File.Exists(Path.Combine(db.DataDirectory, "appointments.json")));
        Assert.True(File.Exists(Path.Combine(db.DataDirectory, "customers.json")));
        Assert.Equal(5, db.GetCustomers().Count);
        Assert.Equal(7, db.GetAppointments().Count);
        Assert.Equal(3, db.GetTodayAppointments().Count);

        var ids = db.GetAppointments().Select(x => x.Id);
        // A second open yields the same Ids in the same order, so seeding did not run again over
        // existing files.
        Assert.Equal(ids, new DatabaseService().GetAppointments().Select(x => x.Id));

        // Even once the appointment file is emptied, a later open does not reseed it, and the
        // customer added here survives.
        db.GetAppointments().ForEach(x => db.DeleteAppointment(x.Id));
        var kept = db.AddOrUpdateCustomer("Deniz Yıldız")!;
        var reopened = new DatabaseService();
        Assert.Empty(reopened.GetAppointments());
        Assert.Contains(reopened.GetCustomers(), x => x.Id == kept.Id);
    }

    [Fact]
    public void ListsAppointmentsByDateTodayAndUpcoming()
    {
        var db = new DatabaseService();
        var later = Book(db, _day);
        var past = Book(db, DateTime.Today.AddDays(-5));
        var done = Book(db, _day, "Tamamlandi");

        var all = db.GetAppointments();
        // GetAppointments returns records sorted by AppointmentDate.
        Assert.Equal(all.OrderBy(x => x.AppointmentDate).Select(x => x.Id), all.Select(x => x.Id));
        Assert.All(db.GetTodayAppointments(), x => Assert.Equal(DateTime.Today, x.AppointmentDate.Date));

        var upcoming = db.GetUpcomingAppointments().Select(x => x.Id).ToList();
        Assert.Contains(later.Id, upcoming);
        Assert.DoesNotContain(past.Id, upcoming);
        // Upcoming leaves out past dates, and also Tamamlandi bookings whose date is still ahead.
        Assert.DoesNotContain(done.Id, upcoming);
    }

    [Fact]
    public void BooksAFreeSlotAndReadsItBack()
    {
        var db = new DatabaseService();
        var slot = _day.AddHours(16);
        Assert.False(db.HasConflict(slot, 60));

        var booked = Book(db, slot, duration: 60);

        var stored = Assert.Single(new DatabaseService().GetAppointments(), x => x.Id == booked.Id);
        Assert.Equal(slot, stored.AppointmentDate);
        // No duration is given here: 16:30 falls inside the stored 16:00–17:00 booking.
        Assert.True(db.HasConflict(slot.AddMinutes(30)));
    }

    [Fact]
    public void ConflictCountsOnlyActiveOverlappingSlots()
    {
        var db = new DatabaseService();
        var slot = _day.AddHours(10);
        var booked = Book(db, slot, duration: 60);
        Book(db, slot.AddHours(3), "Iptal");
        Book(db, slot.AddHours(5), "Gelmedi");
        Book(db, slot.AddHours(6));
        Book(db, _day.AddHours(23.5), duration: 60);

        // The booking runs 10:00–11:00. At 10:45 it overlaps, at 11:00 it is free because ends are
        // exclusive, and passing booked.Id leaves that booking out of the check.
        Assert.True(db.HasConflict(slot.AddMinutes(45)));
        Assert.False(db.HasConflict(slot.AddMinutes(60)));
        Assert.False(db.HasConflict(slot, 60, booked.Id));
        Assert.False(db.HasConflict(slot.AddDays(1)));
        // The Iptal booking at 13:00 and the Gelmedi booking at 15:00 never block.
        Assert.False(db.HasConflict(slot.AddHours(3)));
        Assert.False(db.HasConflict(slot.AddHours(5)));
        // The 16:00 booking lasts 30 minutes, so a 60-minute request at 16:30 only touches its
        // end.
        Assert.False(db.HasConflict(slot.AddHours(6.5), 60));
        // The 23:30 booking runs 60 minutes past midnight, so overlap is judged by time, not
        // calendar day.
        Assert.True(db.HasConflict(_day.AddDays(1)));
    }

    [Fact]
    public void UpdatesAppointmentAndStatus()
    {
        var db = new DatabaseService();
        var booked = Book(db, _day);

        db.UpdateAppointment(new() { Id = booked.Id, AppointmentDate = _day.AddHours(2), ServiceName = "Kontrol" });
        // An unknown Id is ignored, so the count stays 7 seeded + 1 booked = 8.
        db.UpdateAppointment(new() { Id = "unknown", AppointmentDate = _day });
        db.UpdateAppointmentStatus(booked.Id, "Gelmedi");

        var all = new DatabaseService().GetAppointments();
        Assert.Equal(8, all.Count);
        Assert.DoesNotContain(all, x => x.Id == "unknown");
        var stored = Assert.Single(all, x => x.Id == booked.Id);
        // The update replaces the whole record: CustomerName, unset in the update object, comes
        // back empty instead of Test.
        Assert.Equal(("Kontrol", "", "Gelmedi"), (stored.ServiceName, stored.CustomerName, stored.Status));
        Assert.Equal(_day.AddHours(2), stored.AppointmentDate);
    }

    [Fact]
    public void DeletesAppointment()
    {
        var db = new DatabaseService();
        var booked = Book(db, _day);

        db.DeleteAppointment(booked.Id);

        var all = new DatabaseService().GetAppointments();
        Assert.Equal(7, all.Count);
        Assert.DoesNotContain(all, x => x.Id == booked.Id);
    }

    [Fact]
    public void AddsUpdatesListsAndDeletesCustomers()
    {
        var db = new DatabaseService();

        var added = db.AddOrUpdateCustomer("  Deniz Yıldız ", " 0530 123 45 67 ", "deniz@example.com")!;
        Assert.Equal(("Deniz Yıldız", "0530 123 45 67"), (added.FullName, added.Phone));

        // The match is on the trimmed name, ignoring case. The new phone replaces the old one,
        // while a blank email keeps the stored one.
        var again = db.AddOrUpdateCustomer(" deniz yıldız ", "0530 000 00 00", " ")!;
        Assert.Equal(added.Id, again.Id);

        var stored = Assert.Single(db.GetCustomers(), x => x.Id == added.Id);
        Assert.Equal(("0530 000 00 00", "deniz@example.com", 1), (stored.Phone, stored.Email, stored.TotalVisits));
        // Customers come back sorted by full name: the five seeded plus the one added.
        Assert.Equal(
            new[] { "Ali Şahin", "Ayşe Kaya", "Deniz Yıldız", "Fatma Çelik", "Mehmet Demir", "Zeynep Arslan" },
            db.GetCustomers().Select(x => x.FullName));

        db.DeleteCustomer(added.Id);
        Assert.DoesNotContain(db.GetCustomers(), x => x.Id == added.Id);
    }

    [Fact]
    public void ComputesStatsAndTodayRevenue()
    {
        var db = new DatabaseService();
        Book(db, _day, "Gelmedi");
        Book(db, _day, "Tamamlandi");
        var todays = db.GetTodayAppointments().First(x => x.Status == "Bekliyor");
        db.UpdateAppointmentStatus(todays.Id, "Tamamlandi");

        // 9 = 7 seeded + 2 booked. Today stays 3 because both bookings fall on _day.
        Assert.Equal((9, 3, 3, 4, 2), db.GetStats());
        // Only today's Tamamlandi appointments count. The seed gives 250 and the one just
        // completed adds its price, while the completed booking on _day is not today.
        Assert.Equal(250m + todays.Price, db.GetTodayRevenue());
    }

    [Fact]
    public void DamagedFileIsBackedUpAndReadAsEmpty()
    {
        var db = new DatabaseService();
        var file = Path.Combine(db.DataDirectory, "customers.json");
        File.WriteAllText(file, "not json");

        // Invalid JSON reads as an empty list instead of throwing. The file is rewritten as an
        // empty array, and the original text is kept in a customers.json.*.bak copy.
        Assert.Empty(db.GetCustomers());

        Assert.Equal("[]", File.ReadAllText(file));
        var backup = Assert.Single(Directory.GetFiles(db.DataDirectory, "customers.json.*.bak"));
        Assert.Equal("not json", File.ReadAllText(backup));
    }
}
