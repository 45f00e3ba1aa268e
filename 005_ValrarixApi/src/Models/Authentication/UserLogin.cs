/*
 * Login request data; Salt has no initializer and starts null, unlike the empty-string
 * credentials.
 */
using System;

namespace Valrarix.Api.Models.Authentication;

public class UserLogin
{
    public string Username { get; set; } = string.Empty;

    public string Password { get; set; } = string.Empty;
    
    public byte[] Salt { get; set; }

    public Guid VendorId { get; set; }

    public Guid ApplicationId { get; set; }
}
