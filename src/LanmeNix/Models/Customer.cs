/*
 * Plain data record for one customer, stored as JSON, with running visit and spending counters.
 */
namespace LanmeNix.Models;

public class Customer
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string FullName { get; set; } = "";
    public string Phone { get; set; } = "";
    public string Email { get; set; } = "";
    public string Notes { get; set; } = "";
    public string Sector { get; set; } = "";
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public decimal TotalSpent { get; set; }
    /// <summary>
    /// Starts at 0 for a newly added customer and grows by one each time AddOrUpdateCustomer
    /// matches this customer by name.
    /// </summary>
    public int TotalVisits { get; set; }
}
