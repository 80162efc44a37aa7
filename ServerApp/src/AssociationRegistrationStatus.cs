namespace ServerApp
{
    /// <summary>
    /// The result of checking or registering a file or protocol association.
    /// </summary>
    internal enum AssociationRegistrationStatus
    {
        AlreadyExist,
        Created,
        DoesNotExist,
        WrongRegistration,
        SecurityFailure
    }
}
