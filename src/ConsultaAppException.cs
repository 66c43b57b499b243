/*
 * Exception that carries an HTTP status code; the application's error hook turns it into a
 * plain-text response with that status and the message.
 */
using Nancy;
using System;

public class ConsultaAppException : Exception
{
    public HttpStatusCode HttpStatus { get; private set; }

    public ConsultaAppException() { }

    public ConsultaAppException(HttpStatusCode httpStatus, string message) : base(message)
    {
        this.HttpStatus = httpStatus;
    }

    public ConsultaAppException(HttpStatusCode httpStatus, string message, Exception inner) : base(message, inner)
    {
        this.HttpStatus = httpStatus;
    }
}
