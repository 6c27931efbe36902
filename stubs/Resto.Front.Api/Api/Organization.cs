// Stand-in for the POS front host's plug-in API (Resto.Front.Api): host organization, users and
// credentials, clients (guests) and client search, cafe sessions.
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.Data.Organization
{
    public interface ITerminal
    {
        Guid Id { get; }
    }

    public interface ITerminalsGroup
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IRestaurant
    {
        string Name { get; }
        string RegistrationNumber { get; }
    }

    public interface IPointOfSale
    {
    }
}

namespace Resto.Front.Api.Data.Security
{
    /// <summary>
    /// Empty in this stub, while the host API's user has members such as Id and Name.
    /// </summary>
    public interface IUser
    {
    }

    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public enum Gender
    {
        NotSpecified,
        Male,
        Female
    }

    public interface IClient
    {
        Guid Id { get; }
        string Comment { get; }
        Gender Gender { get; }
        IReadOnlyList<IPhone> Phones { get; }
        IReadOnlyList<IEmail> Emails { get; }
    }

    public interface IPhone
    {
        string Value { get; }
    }

    public interface IEmail
    {
        string Value { get; }
    }

    public sealed class PhoneDto
    {
        public string PhoneValue { get; set; }
        public bool IsMain { get; set; }
    }

    public sealed class EmailDto
    {
        public string EmailValue { get; set; }
        public string Comment { get; set; }
        public bool IsMain { get; set; }
    }
}

namespace Resto.Front.Api.Data.Search
{
    public enum SearchType
    {
        EqualOrStartingFrom
    }

    [Flags]
    public enum ClientFields
    {
        StringFieldAll = 1
    }
}

namespace Resto.Front.Api.Data.Olap
{
    public interface ICafeSession
    {
        int Number { get; }
        DateTime OpenTime { get; }
    }
}
