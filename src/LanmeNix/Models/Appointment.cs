/*
 * Plain data record for one booked appointment, stored as JSON by the persistence service, with
 * the customer's name and phone copied onto it next to CustomerId.
 */
namespace LanmeNix.Models;

public class Appointment
{
    /// <summary>
    /// A fresh GUID string per instance; update, status-change, delete and conflict checks find
    /// records by matching this value.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string CustomerId { get; set; } = "";
    public string CustomerName { get; set; } = "";
    public string CustomerPhone { get; set; } = "";
    public DateTime AppointmentDate { get; set; }
    /// <summary>
    /// With AppointmentDate, sets the time span that HasConflict tests for overlap.
    /// </summary>
    public int DurationMinutes { get; set; } = 30;
    public string ServiceName { get; set; } = "";
    /// <summary>Bekliyor | Tamamlandi | Iptal | Gelmedi</summary>
    public string Status { get; set; } = "Bekliyor";
    public string Notes { get; set; } = "";
    public decimal Price { get; set; }
    /// <summary>Color tag hex for calendar visualization</summary>
    public string ColorTag { get; set; } = "#4F46E5";
    public DateTime CreatedAt { get; set; } = DateTime.Now;
}
