/// <summary>Protects the server passwords that the migration writes into the target settings.</summary>
internal interface IStringProtector
{
    string EncryptString(string value);
}
