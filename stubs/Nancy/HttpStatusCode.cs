// Stand-in for Nancy 1.x (NuGet serves none): the HTTP status codes, with Nancy's names.
namespace Nancy
{
    public enum HttpStatusCode
    {
        OK = 200,
        Created = 201,
        NoContent = 204,
        MovedPermanently = 301,
        SeeOther = 303,
        NotModified = 304,
        BadRequest = 400,
        Unauthorized = 401,
        Forbidden = 403,
        NotFound = 404,
        MethodNotAllowed = 405,
        InternalServerError = 500,
    }
}
