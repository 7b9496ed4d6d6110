/*
 * Opens the appointment store and prints today's appointments. It then adds or updates a customer
 * by name and books that customer for 60 minutes tomorrow at 16:00, unless the slot overlaps an
 * active booking. Last, it prints the appointment counts and today's revenue.
 */
using LanmeNix.Services;

var db = new DatabaseService();
Console.WriteLine($"Data folder: {db.DataDirectory}");

Console.WriteLine("Today's appointments:");
foreach (var a in db.GetTodayAppointments())
    Console.WriteLine($"  {a.AppointmentDate:HH:mm}  {a.CustomerName}  {a.ServiceName}  {a.Status}  {a.Price}");

var customer = db.AddOrUpdateCustomer("Deniz Yıldız", "0530 123 45 67", "deniz@example.com", sector: "Kuaför")!;
var slot = DateTime.Today.AddDays(1).AddHours(16);
// The check runs before booking. The tests show that overlaps are end-exclusive, and that Iptal or
// Gelmedi bookings never block a slot.
if (db.HasConflict(slot, 60))
{
    Console.WriteLine($"The slot {slot:yyyy-MM-dd HH:mm} is taken.");
}
else
{
    db.AddAppointment(new()
    {
        CustomerId = customer.Id,
        CustomerName = customer.FullName,
        CustomerPhone = customer.Phone,
        AppointmentDate = slot,
        DurationMinutes = 60,
        ServiceName = "Saç Kesimi",
        Price = 300m,
    });
    Console.WriteLine($"Booked {customer.FullName} on {slot:yyyy-MM-dd HH:mm} for 60 minutes.");
}

// The tuple comes back in this order: total, today, waiting, done, cancelled.
var (total, today, waiting, done, cancelled) = db.GetStats();
Console.WriteLine($"Total {total}, today {today}, waiting {waiting}, done {done}, cancelled {cancelled}");
Console.WriteLine($"Today's revenue: {db.GetTodayRevenue()}");
