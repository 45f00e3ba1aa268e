/*
 * Outcome of an authentication attempt; unlike User and Error, Status is a public field.
 */
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Api.Models.Authentication;

public class AuthenticationResponse
{
    public User? User { get; set; }
    
    public AuthenticationStatus Status;

    public Error? Error { get; set; }
}
